namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Names of the two semaphores that pace one client against the cycle of one component. On
    /// the wire it is a VMxRealtimeEventSyncronisation (data contract
    /// "IVMxRealtimeEventSyncronisation"); only the names cross the boundary.
    /// </summary>
    public interface IVMxRealtimeEventSyncronisationV1
    {
        /// <summary>
        /// Name of the semaphore the middleware releases when the component cycle is done.
        /// </summary>
        string SyncElementExecuteDoneName { get; }

        /// <summary>
        /// Name of the semaphore the client releases when it has finished its transaction.
        /// </summary>
        string SyncElementTransactDoneName { get; }
    }
}
