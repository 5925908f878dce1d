namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using VirtualCommisioning.Utilities;
    using Interfaces;
    using Interfaces.Internal;
    using SAF.Libraries.Infrastructure.BTrace;

    /// <summary>
    /// Class implementing the IMWNCUPerformance service.
    /// </summary>
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    [ServiceBehavior(IgnoreExtensionDataObject = true, InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class VMxNCUPerformanceService : IMWNCUPerformanceService, IVMxEventListener
    {
        /// <summary>
        /// Reference of the IVMServiceProvider containing references to all other services of VMxV1 Middleware component
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// Member variable referencing the waiting strategy.
        /// </summary>
        private IMWSchedulingWaitStrategy _schedulingWaitStrategy;

        /// <summary>
        /// Member variable referencing a stopwatch to measure the performance.
        /// </summary>
        private Stopwatch _stopWatch;

        /// <summary>
        /// Member variable for the SYSCLOCK_CYCLE_TIME from the NCU-specific machine data [ms].
        /// </summary>
        private double _sysClockCyleTimeMilliseconds;

        /// <summary>
        /// Member variable for the projected period of the NCU [ms].
        /// </summary>
        private double _expectedTime;

        /// <summary>
        /// Member variable for the maximum period.
        /// </summary>
        private uint _maximumPeriod;

        /// <summary>
        /// Member variable representing actual RT cycle.
        /// </summary>
        private uint _cycleCounter;

        /// <summary>
        /// Member variable representing the sum of performance ticks.
        /// </summary>
        private long _performanceTicksSum;

        /// <summary>
        /// Member variable representing the sum of caluculated performance percentages.
        /// </summary>
        private uint _performancePercentageSumCounter;

        /// <summary>
        /// Member variable for the performance. [%]
        /// </summary>
        private uint _performanceAveragPercentage;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxNCUPerformanceService"/> class.
        /// </summary>
        /// <param name="serviceProvider">The interface containing references to all services of the DriveManager component</param>
        public VMxNCUPerformanceService(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _stopWatch = new Stopwatch();
            _sysClockCyleTimeMilliseconds = 0;
            _expectedTime = 0;
            _maximumPeriod = 0;
            _cycleCounter = 0;
            _performanceAveragPercentage = 0;
            // The service starts at full speed until project metrics are loaded, since no cycle
            // time or period is known yet.
            _schedulingWaitStrategy = new VMxSchedulingFullSpeedStrategy();
        }

        /// <summary>
        /// Read performance in percent.
        /// </summary>
        /// <value>
        /// Callback to event handler.
        /// </value>
        public uint PerformanceAveragePercentage
        {
            get => _performanceAveragPercentage;
            set
            {
                _performanceAveragPercentage = value;
                // Every assignment raises the sample-changed callback, even when the value is the
                // same as before.
                _serviceProvider?.SampleDataChangedCallback?.SampleDataChanged(VMxSampleTypeEnum.PerformanceAveragPercentage, value);
            }
        }

        /// <summary>
        /// Gets or sets the scheduling wait strategy.
        /// </summary>
        /// <value>
        /// The Velocity enum of the wait strategy.
        /// </value>
        public VMxSchedulingVelocityEnum SchedulingWaitStrategy
        {
            get
            {
                if (null == _schedulingWaitStrategy)
                {
                    return VMxSchedulingVelocityEnum.Invalid;
                }
                return _schedulingWaitStrategy.GetWaitingStrategy();
            }
            set
            {
                // The null guard means a strategy that was never created cannot be set through
                // this property.
                if (null == _schedulingWaitStrategy)
                {
                    return;
                }

                switch (value)
                {
                    case VMxSchedulingVelocityEnum.RealTimeSpeed:
                        // The cycle time is converted from double to uint, so fractional
                        // milliseconds are lost in pacing while _expectedTime keeps them; for
                        // example, 1.5 ms pacing waits 1 ms per unit.
                        _schedulingWaitStrategy = new VMxSchedulingRealTimeSpeedStrategy(_maximumPeriod, VCTypeDoubleConverter.ToUInt32(_sysClockCyleTimeMilliseconds));
                        break;
                    case VMxSchedulingVelocityEnum.FullSpeed:
                        _schedulingWaitStrategy = new VMxSchedulingFullSpeedStrategy();
                        break;
                }

                // The callback fires for any value, including ones that match no case and so leave
                // the strategy unchanged.
                _serviceProvider?.SampleDataChangedCallback?.SampleDataChanged(VMxSampleTypeEnum.SchedulerWaitStrategy, (int)value);
            }
        }

        /// <summary>
        /// Resets the time measurement.
        /// </summary>
        /// <returns>true, if the call was successfull, otherwise false.</returns>
        public bool ResetTimeMeasurement()
        {
            return _schedulingWaitStrategy.Reset();
        }

        /// <summary>
        /// Event handler mechanism provided by interface IVMxEventListener
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (null == args || null == args.Event)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.SchedulingIsStarted:
                    {
                        // The stopwatch is started once per group of _maximumPeriod cycles, not on
                        // every cycle.
                        SchedulingIsStarted();
                    }
                    break;
                case VMxEventTypeEnum.FlowSchedulingIsDone:
                    {
                        SchedulingIsDone();
                    }
                    break;
                case VMxEventTypeEnum.ProjectSpecificMetricIsLoaded:
                    {
                        UpdateProjectSpecificMetricValues();
                    }
                    break;
                case VMxEventTypeEnum.PaceResumeHasFailed:
                case VMxEventTypeEnum.FastSchedulerMessageIsReceived:
                case VMxEventTypeEnum.HealthMonitorParameterIsChanged:
                    {
                        // These events invalidate the current measurement, so the displayed
                        // percentage drops to zero.
                        SetPerormancePercentageToZero();
                    }
                    break;
                case VMxEventTypeEnum.NcuModelIsLoaded:
                case VMxEventTypeEnum.CncModelIsLoaded:
                case VMxEventTypeEnum.CurrentProjectIsChanged:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the performance percentage to zero.
        /// </summary>
        private void SetPerormancePercentageToZero()
        {
            PerformanceAveragePercentage = 0;
        }

        /// <summary>
        /// Updates the project specific metric values.
        /// </summary>
        private void UpdateProjectSpecificMetricValues()
        {
            if (null == SchedulingService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return;
            }

            // The metric values are applied only when both reads succeed, so a partial failure
            // keeps the old period and cycle time.
            VCResult<double> sysClockCyleTimeMilliseconds = ReadSystemClockCycleTimeMilliseconds();

            if (!sysClockCyleTimeMilliseconds.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read SystemClockCycleTime!");
                return;
            }

            IVCResult<uint> maxPeriodNumber = SchedulingService.GetMaximumPeriodNumber();

            if (!maxPeriodNumber.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read maximum period number!");
                return;
            }

            _maximumPeriod = maxPeriodNumber.Value;
            // Cycles counted before (or under an earlier period) start no group here: the next
            // group of _maximumPeriod cycles is counted from zero.
            _cycleCounter = 0;
            _sysClockCyleTimeMilliseconds = sysClockCyleTimeMilliseconds.Value;
            // The expected time for one full group of cycles; for example, 2 ms × 4 periods = 8
            // ms.
            _expectedTime = _sysClockCyleTimeMilliseconds * _maximumPeriod;
            // Loading metrics always switches to real-time pacing, replacing any full-speed
            // selection.
            _schedulingWaitStrategy = new VMxSchedulingRealTimeSpeedStrategy(_maximumPeriod, VCTypeDoubleConverter.ToUInt32(_sysClockCyleTimeMilliseconds));
        }

        /// <summary>
        /// Reads the SYSCLOCK_CYCLE_TIME_MS from the NCU-specific machine data [ms].
        /// </summary>
        /// <returns>value of SYSCLOCK_CYCLE_TIME_MS from the NCU-specific machine data [ms].</returns>
        private VCResult<double> ReadSystemClockCycleTimeMilliseconds()
        {
            if (null == _serviceProvider?.DataDictionaryAccessService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<double>();
            }

            IVCResult<double> ret = _serviceProvider.DataDictionaryAccessService
                .GetValue<double>("simNCK", "NCK.MD10050_MN_SYSCLOCK_CYCLE_TIME");

            if (!ret.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read SystemClockCycle time from data catalog!");
                return new VCResult<double>();
            }

            // The machine data value is in seconds, and multiplying by 1000 gives ms; for example,
            // 0.002 s becomes 2 ms.
            return new VCResult<double>(ret.Value * 1000.0, true);
        }

        /// <summary>
        /// Calculates the performance ratio.
        /// </summary>
        /// <param name="actualTime">The actual time [ms].</param>
        /// <returns>performance ratio in percent.</returns>
        private uint CalculatePerformanceRatio(double actualTime)
        {
            // This avoids division by zero; a zero average duration reports 0 %.
            if (0 == actualTime)
            {
                return 0;
            }

            //performance = expected / actual
            double performance = _expectedTime / actualTime * 100.0;

            uint performanceUint = 0;

            try
            {
                // Convert.ToUInt32 rounds to the nearest integer and throws on values outside the
                // uint range.
                performanceUint = Convert.ToUInt32(performance);
            }
            catch (OverflowException overflowException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "OverflowException: {0}", overflowException.ToString());
                return 0;
            }

            return performanceUint;
        }

        /// <summary>
        /// Is the cycle running.
        /// </summary>
        /// <returns>true, if in running otherwise false.</returns>
        private bool IsCycleRunning()
        {
            return 0 != _cycleCounter;
        }

        /// <summary>
        /// Schedulings the is started.
        /// </summary>
        private void SchedulingIsStarted()
        {
            if (IsCycleRunning())
            {
                return;
            }

            // A new stopwatch replaces the old one, so time between the group end and the next
            // start is not measured.
            _stopWatch = System.Diagnostics.Stopwatch.StartNew();
        }

        /// <summary>
        /// Schedulings the is done.
        /// </summary>
        private void SchedulingIsDone()
        {
            _cycleCounter++;

            // With _maximumPeriod at 0, equality is never reached once the counter passes 0, so no
            // measurement completes until metrics load.
            if (_cycleCounter == _maximumPeriod)
            {
                if (null != _schedulingWaitStrategy)
                {
                    // The pacing wait runs before the stopwatch stops, so time spent sleeping
                    // counts toward the measured duration.
                    _schedulingWaitStrategy.Waiting();
                }

                _stopWatch.Stop();
                CalculateAvgPerformanceRatio(_stopWatch.Elapsed);
                _cycleCounter = 0;
                // Resetting the counter to zero lets the next SchedulingIsStarted create a new
                // stopwatch.
                _stopWatch.Reset();
            }
        }

        /// <summary>
        /// Gets the ceiling ms time from time span.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns>the ceiled millisecondsTimespan.</returns>
        private double GetCeilingMsTimeFromTimeSpan(long ticks)
        {
            if (ticks <= 0)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get milliseconds time from timespan!");
                return 0;
            }

            //One millisecond is equal to ten thousand ticks
            return Math.Ceiling(Convert.ToDouble(ticks) / Convert.ToDouble(TimeSpan.TicksPerMillisecond));
        }

        /// <summary>
        /// Calculates the average performance ratio.
        /// </summary>
        /// <param name="elapsed">The measured time.</param>
        private void CalculateAvgPerformanceRatio(TimeSpan elapsed)
        {
            _performanceTicksSum += elapsed.Ticks;
            _performancePercentageSumCounter++;

            // The percentage is published once per 64 completed groups, as an average of their
            // durations.
            if (_performancePercentageSumCounter >= 64)
            {
                // The sums are integers, so the mean tick count is truncated before it is
                // converted to milliseconds.
                long averageTicks = _performanceTicksSum / _performancePercentageSumCounter;

                PerformanceAveragePercentage = CalculatePerformanceRatio(GetCeilingMsTimeFromTimeSpan(averageTicks));
                _performancePercentageSumCounter = 0;
                _performanceTicksSum = 0;
            }
        }

        /// <summary>
        /// Gets the scheduling service.
        /// </summary>
        /// <value>
        /// The scheduling service.
        /// </value>
        private IMWSchedulingService SchedulingService
        {
            get
            {
                // Null is returned with a trace instead of throwing, so callers must check the
                // result.
                if (null == _serviceProvider)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider");
                    return null;
                }

                if (null == _serviceProvider.BackendServiceProvider)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend service provider");
                    return null;
                }

                return _serviceProvider.BackendServiceProvider.SchedulingService;
            }
        }
    }
}
