namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// How the event service delivers an event: at once (synchronous) or through the queue and
    /// observer thread (asynchronous).
    /// </summary>
    public interface IMWEventStrategy
    {
        /// <summary>
        /// Sends an event.
        /// </summary>
        bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);

        /// <summary>
        /// Sends an event and returns once it has been delivered.
        /// </summary>
        bool SendEventAndWaitForProcessing(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent);
    }
}
