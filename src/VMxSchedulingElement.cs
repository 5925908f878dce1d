using System.Globalization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Scheduling element
    /// </summary>
    public class VMxSchedulingElement : IMWSchedulingElement
    {
        private readonly IMWComponent _component;
        private readonly IVMxEventServiceV1 _eventService;
        /// <summary>
        /// This is the number of Schedule calls between runs. For example, period 1 runs every
        /// cycle and period 10 runs on every 10th call.
        /// </summary>
        private readonly uint _period;
        private ushort _priority;
        /// <summary>
        /// This counts down from the period to zero. The component is considered only when it
        /// reaches zero.
        /// </summary>
        private uint _cycleCount;

        /// <summary>
        /// Priority, i.e. position in the scheduling sequence
        /// </summary>
        public ushort Priority
        {
            get { return _priority; }
        }

        /// <summary>
        /// Period, i.e. every nth cycle the component will be scheduled
        /// </summary>
        public uint Period
        {
            get { return _period; }
        }

        /// <summary>
        /// Corresponding component
        /// </summary>
        public IMWComponent Component
        {
            get { return _component; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxSchedulingElement"/> class.
        /// </summary>
        /// <param name="component">Component to be scheduled</param>
        /// <param name="priority">Priority</param>
        /// <param name="period">Period</param>
        /// <param name="eventService">Event service</param>
        public VMxSchedulingElement(IMWComponent component, ushort priority, uint period, IVMxEventServiceV1 eventService)
        {
            _eventService = eventService;
            _component = component;
            _priority = priority;
            _period = period;
            // The counter starts at the period, so the first run happens on the period-th call,
            // not the first.
            ResetCycleCount();
        }

        /// <summary>
        /// Does the scheduling, i.e. decideds if the current component will be scheduled or not in the current cycle
        /// and calls ExecuteComponent on it if necessary.
        ///
        /// </summary>
        /// <returns>True if successful and if component is properly scheduled</returns>
        public bool Schedule()
        {
            // This is decremented before the test. With period 3 the counter goes 2, 1, 0, so the
            // component runs on call 3 and then the counter resets to 3.
            --_cycleCount;
            if (0 != _cycleCount)
            {
                // A cycle where the component is not due counts as success.
                return true;
            }

            bool success = true;
            // A component whose scheduling is disabled is skipped but still reported as a success.
            // Its counter resets as if it had run.
            if (IsScheduled() && !Execute())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Execute failed for component {0}!", _component.Info.Name);
                success = false;
            }

            // The counter is reset whether or not the run succeeded, so a failing component is
            // retried only after a full period.
            ResetCycleCount();

            return success;
        }

        /// <summary>
        /// String representation of the scheduling element
        /// </summary>
        /// <returns>String</returns>
        public override string ToString ()
        {
            // The invariant culture keeps the numbers in this log text independent of the
            // machine's locale.
            return string.Format(CultureInfo.InvariantCulture, "Name={0} Period={1} Priority={2}",
                null != _component && null != _component.Info ? _component.Info.Name : "???", _period, _priority );
        }

        /// <summary>
        /// Calls the ExecuteComponent mthod on the component and throws a SchedulingComponentCycleDone event afterwards.
        /// </summary>
        /// <returns>True if successful</returns>
        private bool Execute()
        {
            if (null == _component)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component!");
                return false;
            }

            // The done event is sent only after a successful run. A failed run sends no event.
            if (!_component.ExecuteComponent())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Execute failed for component {0}!", _component.Info.Name);
                return false;
            }

            if (!SendComponentSchedulingDoneEvent())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send component scheduling done event!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws a SchedulingComponentCycleDone event
        /// </summary>
        /// <returns>True if successful</returns>
        private bool SendComponentSchedulingDoneEvent()
        {
            if (null == _eventService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event service!");
                return false;
            }

            // This reports only the component's done event, with no component data attached.
            // Listeners must read CurrentScheduledElement from the strategy to know which
            // component finished.
            if (!_eventService.SendEvent(VMxEventTypeEnum.SchedulingComponentCycleDone))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to send SchedulingComponentCycleDone event!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates if the component in this scheduling element should be scheduled.
        /// </summary>
        /// <returns>True if the component will be scheduled</returns>
        private bool IsScheduled()
        {
            // A missing component or Info counts as not scheduled, so Schedule skips the run and
            // still returns true.
            if (null == _component || null == _component.Info)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component!");
                return false;
            }

            return _component.Info.IsScheduleEnabled;
        }

        /// <summary>
        /// Resets the cycle count to the period, i.e. if period is 10 the next scheduling of the component will happen 
        /// after 10 cycles, which is the same as schedule only every 10th cycle.
        /// </summary>
        private void ResetCycleCount()
        {
            // Because the count is reloaded from the period, a period of 10 results in one run
            // every 10 calls.
            _cycleCount = _period;
        }
    }
}
