namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Services that live as long as the backend: scheduling and work data.
    /// </summary>
    public interface IMWBackendServiceProvider
    {
        /// <summary>
        /// Work data service.
        /// </summary>
        IMWWorkDataService WorkDataService { get; }

        /// <summary>
        /// Scheduling service.
        /// </summary>
        IMWSchedulingService SchedulingService { get; }
    }
}
