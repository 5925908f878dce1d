using System;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Provides the native callback through which components send events to the middleware.
    /// </summary>
    public interface IMWComponentEventSender
    {
        /// <summary>
        /// Gets the function pointer that components call to send an event.
        /// </summary>
        /// <returns>The callback address</returns>
        IntPtr GetSendEventCallbackAdress();
    }
}
