namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Start and stop of a middleware service. In-process only; not a WCF contract.
    /// </summary>
    public interface IVMxService
    {
        /// <summary>
        /// Starts the service; false if it is already running or cannot start.
        /// </summary>
        bool StartService();

        /// <summary>
        /// Stops the service; false if stopping failed.
        /// </summary>
        bool StopService();

        /// <summary>
        /// True while the service is running.
        /// </summary>
        bool IsServiceRunning();
    }
}
