namespace Siemens.VirtualPlatform.Middleware
{
    using Interfaces;
    using Interfaces.Internal;
    using SAF.Libraries.Infrastructure.BTrace;
    using VirtualCommisioning.Utilities;
    using VirtualCommisioning.Utilities.Interfaces;

    /// <summary>
    /// The implementation of RealTimeSpeed wait strategy.
    /// </summary>
    public class VMxSchedulingRealTimeSpeedStrategyImpl
    {
        /// <summary>
        /// Member variable for the waiting helper.
        /// </summary>
        private IVCWaitHelper _waitHelper;

        /// <summary>
        /// Member variable for the time helper.
        /// </summary>
        private IMWTimeHelper _timeHelper;

        /// <summary>
        /// Member variable for the time span defining the time to wait in milliseconds.
        /// </summary>
        private int _timeToWaitForMilliseconds;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxSchedulingRealTimeSpeedStrategyImpl" /> class.
        /// </summary>
        /// <param name="waitHelper">The reference to the wait helper.</param>
        /// <param name="timeHelper">The time helper.</param>
        /// <param name="period">The period.</param>
        /// <param name="sysclock_cycle_time_milliSec">The sysclock cycle time in milliseconds.</param>
        public VMxSchedulingRealTimeSpeedStrategyImpl(IVCWaitHelper waitHelper, IMWTimeHelper timeHelper, uint period, uint sysclock_cycle_time_milliSec)
        {
            // Both factors are uint, so the product is computed in uint and can wrap before it is
            // widened to long; for example, period 4 and cycle time 2 give 8 ms.
            long waitTimeMs = period * sysclock_cycle_time_milliSec;
            // The wait span is fixed at construction, so later changes to period or cycle time
            // need a new instance.
            _timeToWaitForMilliseconds = VCTypeLongConverter.ToInt32(waitTimeMs);
            _waitHelper = waitHelper;
            _timeHelper = timeHelper;

            if (null != _timeHelper)
            {
                // Starts the expected-time baseline here, so the first Waiting call measures from
                // construction.
                _timeHelper.SetToNow();
            }
        }

        /// <summary>
        /// Waits.
        /// </summary>
        /// <returns>true, if the call succeeded; otherwise false.</returns>
        public bool Waiting()
        {
            if (null == _waitHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access wait helper!");
                return false;
            }

            if (null == _timeHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access time helper!");
                return false;
            }

            // The expected time moves forward by one full span per call and is not re-read from
            // the clock, so a late cycle shortens the next sleep instead of drifting.
            _timeHelper.AddMillisecondsToExpectedDateTime(_timeToWaitForMilliseconds);

            // A zero or negative difference means the simulation is behind schedule, and the sleep
            // is skipped.
            int timeToSleepInMilliseconds = _timeHelper.GetTimeDifferenceToNowInMilliseconds();

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "timet to sleep in milliseconds:{0}", timeToSleepInMilliseconds);

            // When running late, no sleep happens and the method still returns true, so the call
            // keeps the pace without catching up by skipping.
            if (timeToSleepInMilliseconds > 0)
            {
                if (!_waitHelper.Sleep(timeToSleepInMilliseconds))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "TreadSleep failed!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the waiting strategy.
        /// </summary>
        /// <returns>Waiting strategy.</returns>
        public VMxSchedulingVelocityEnum GetWaitingStrategy()
        {
            return VMxSchedulingVelocityEnum.RealTimeSpeed;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        /// <returns>true, if the call succeeded; otherwise false.</returns>
        public bool Reset()
        {
            if (null == _timeHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "access to TimeHelper failed!");
                return false;
            }

            _timeHelper.SetToNow();
            return true;
        }
    }
}
