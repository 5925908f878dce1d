using System.Linq;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Serial scheduler strategy
    /// </summary>
    public class VMxSchedulerSerialStrategy : IMWSchedulerStrategy
    {
        private readonly MWSchedulingElementContainer _schedulingElements;
        /// <summary>
        /// This holds the component of the element being handled, even when that element is not due
        /// this cycle. It keeps the last one after the loop ends.
        /// </summary>
        private IMWComponent _currentScheduledComponent;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxSchedulerSerialStrategy"/> class.
        /// </summary>
        /// <param name="schedulingElements">Scheduling elements.</param>
        public VMxSchedulerSerialStrategy(MWSchedulingElementContainer schedulingElements)
        {
            _schedulingElements = schedulingElements;
        }

        /// <summary>
        /// Currently scheduled component
        /// </summary>
        public IMWComponent CurrentScheduledElement
        {
            get { return _currentScheduledComponent; }
        }

        /// <summary>
        /// Called before DoScheduling() is called. Can be used to do some setup for the scheduling.
        /// </summary>
        /// <returns>True if successful</returns>
        public bool Setup()
        {
            return true;
        }

        /// <summary>
        /// Called after DoScheduling() is called. Can be used to clean up stuff from the setup.
        /// </summary>
        /// <returns>True if successful</returns>
        public bool TearDown()
        {
            return true;
        }

        /// <summary>
        /// Does the scheduling, i.e. calls ExecuteComponent() for each scheduled component.
        /// 
        /// </summary>
        /// <returns>True if successful</returns>
        public bool DoScheduling()
        {
            // A null container fails the whole cycle rather than counting as an empty schedule.
            if (null == _schedulingElements)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling element list!");
                return false;
            }

            // Lower Priority values run first. OrderBy is stable, so elements with equal priority
            // keep their container order.
            var orderedList =
                from scheduling in _schedulingElements
                orderby scheduling.Priority
                select scheduling;

            // The sorted list is materialised once before the loop, so the order is fixed for the
            // whole cycle.
            var schedulingElements = orderedList.ToList();
            foreach (var scheduling in schedulingElements)
            {
                // A null element aborts the cycle, and the elements after it are not scheduled
                // this time.
                if (null == scheduling)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component");
                    return false;
                }

                _currentScheduledComponent = scheduling.Component;
                // The first failing element stops the cycle. Higher-priority elements have already
                // run, and the rest do not run this cycle.
                if (!scheduling.Schedule())
                {
                    return false;
                }
            }

            // An empty container yields true with nothing run.
            return true;
        }
    }
}
