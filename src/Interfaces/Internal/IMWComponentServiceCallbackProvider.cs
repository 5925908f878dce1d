namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Gives the callback channel of the subscribed component service client.
    /// </summary>
    public interface IMWComponentServiceCallbackProvider
    {
        /// <summary>
        /// Callback of the subscribed client; null if no one subscribed.
        /// </summary>
        IVMxComponentServiceCallbackV1 ComponentServiceCallback { get; }
    }
}
