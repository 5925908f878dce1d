using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the realtime event service (VMxRealtimeEventService): paces a client
    /// against the cycle of one component through two named semaphores.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(VMxRealtimeEventSyncronisation))]
    [ServiceKnownType(typeof(VCResult<IVMxRealtimeEventSyncronisationV1>))]
    public interface IVMxRealtimeEventServiceV1
    {
        /// <summary>
        /// Registers the client for the cycle of the module; answers the semaphore names.
        /// </summary>
        /// <param name="moduleName">Name of a loaded component</param>
        /// <param name="uniqueClientName">Name unique to the client</param>
        [OperationContract]
        IVCResult<IVMxRealtimeEventSyncronisationV1> RegisterForRealtimeEvents(string moduleName, string uniqueClientName);

        /// <summary>
        /// Removes the registration and its semaphores.
        /// </summary>
        [OperationContract]
        bool UnregisterForRealtimeEvents(string moduleName, string uniqueClientName);
    }
}
