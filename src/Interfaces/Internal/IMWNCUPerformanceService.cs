namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Simulation speed: wait strategy of the scheduler and the measured performance.
    /// </summary>
    public interface IMWNCUPerformanceService
    {
        /// <summary>
        /// Average performance against real time, in percent.
        /// </summary>
        uint PerformanceAveragePercentage { get; }

        /// <summary>
        /// Wait strategy of the scheduler (real time, as fast as possible, paused).
        /// </summary>
        VMxSchedulingVelocityEnum SchedulingWaitStrategy { get; set; }

        /// <summary>
        /// Starts the time measurement anew.
        /// </summary>
        bool ResetTimeMeasurement();
    }
}
