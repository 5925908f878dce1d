namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the state operation manager: queues the operations on the session state.
    /// </summary>
    public interface IMWStateOperationManager : IVMxStateOperationManagerV1
    {
        /// <summary>
        /// Callback of the subscribed client; null if no one subscribed.
        /// </summary>
        IVMxStateOperationManagerCallbackV1 Callback { get; }
    }
}
