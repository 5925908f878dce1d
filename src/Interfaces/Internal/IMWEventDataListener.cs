namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Receives the events that the observer thread takes from the queue.
    /// </summary>
    public interface IMWEventDataListener
    {
        /// <summary>
        /// Delivers one event.
        /// </summary>
        /// <param name="vcEvent">The event with its ticket.</param>
        void OnVCEventData(IMWEventData vcEvent);
    }
}
