namespace Siemens.VirtualPlatform.Middleware
{
    using Interfaces;
    using Interfaces.Internal;
    using SAF.Libraries.Infrastructure.BTrace;

    /// <summary>
    /// Class defining a wait strategy which runs at real time speed.
    /// </summary>
    public class VMxSchedulingRealTimeSpeedStrategy : IMWSchedulingWaitStrategy
    {
        /// <summary>
        /// The Scheduling RealTime speed strategy implementation.
        /// </summary>
        private readonly VMxSchedulingRealTimeSpeedStrategyImpl _schedulingRealTimeSpeedStrategyImpl;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxSchedulingRealTimeSpeedStrategy" /> class.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <param name="sysclock_cycle_time_milliSec">The sysclock cycle time in milliseconds.</param>
        public VMxSchedulingRealTimeSpeedStrategy(uint period, uint sysclock_cycle_time_milliSec)
        {
            // Each strategy instance owns its own wait helper and time helper, so replacing the
            // strategy also discards the old timing baseline.
            VirtualCommisioning.Utilities.Interfaces.IVCWaitHelper waitHelper = new VirtualCommisioning.Utilities.VCWaitHelper();

            var timeHelper = new VMxTimeHelper();

            // The time helper is started in the constructor of the implementation, so pacing
            // begins from the moment the strategy is created.
            _schedulingRealTimeSpeedStrategyImpl = new VMxSchedulingRealTimeSpeedStrategyImpl(waitHelper, timeHelper, period, sysclock_cycle_time_milliSec);
        }

        /// <summary>
        /// Waits this instance.
        /// </summary>
        /// <returns>The implementation has returned successful.</returns>
        public bool Waiting()
        {
            // The field is readonly and set in the constructor, so this check guards only against
            // a failed assignment there.
            if (null == _schedulingRealTimeSpeedStrategyImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access implementation!");
                return false;
            }

            return _schedulingRealTimeSpeedStrategyImpl.Waiting();
        }

        /// <summary>
        /// Gets the waiting strategy.
        /// </summary>
        /// <returns>the waiting strategy</returns>
        public VMxSchedulingVelocityEnum GetWaitingStrategy()
        {
            if (null == _schedulingRealTimeSpeedStrategyImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access implementation!");
                // Invalid is returned instead of RealTimeSpeed, so callers can tell that no pacing
                // implementation is present.
                return VMxSchedulingVelocityEnum.Invalid;
            }

            return _schedulingRealTimeSpeedStrategyImpl.GetWaitingStrategy();
        }

        /// <summary>
        /// Resets the time measurement.
        /// </summary>
        /// <returns>true, if the call was successfull, otherwise false.</returns>
        public bool Reset()
        {
            if (null == _schedulingRealTimeSpeedStrategyImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access implementation!");
                return false;
            }

            // Reset moves the expected-time baseline to now, so any backlog of late cycles is
            // forgotten.
            return _schedulingRealTimeSpeedStrategyImpl.Reset();
        }
    }
}
