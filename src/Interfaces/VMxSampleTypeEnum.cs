namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Kind of a monitoring sample (IVMxSampleDataEntryV1).
    /// </summary>
    public enum VMxSampleTypeEnum
    {
        Invalid = 0,
        /// <summary>Component status, a VMxComponentStatusEnum as int.</summary>
        Status = 1,
        ComponentMinTime = 2,
        ComponentMaxTime = 3,
        ComponentAvgTime = 4,
        ComponentBootTime = 5,
        ComponentShutdownTime = 6,
        ComponentCycleCount = 7,
        /// <summary>Scheduler cycles of the middleware.</summary>
        MWCycleCount = 8,
        PerformanceAveragPercentage = 9,
        /// <summary>A VMxSchedulingVelocityEnum as int.</summary>
        SchedulerWaitStrategy = 10,
    }
}
