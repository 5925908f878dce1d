namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Gives the callback channel of the subscribed project service client.
    /// </summary>
    public interface IMWProjectServiceCallbackProvider
    {
        /// <summary>
        /// Callback of the subscribed client; null if no one subscribed.
        /// </summary>
        IVMxProjectServiceCallbackV1 ProjectServiceCallback { get; }
    }
}
