namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The queue that the event observer thread empties.
    /// </summary>
    public interface IMWEventQueueProvider
    {
        /// <summary>
        /// Whether events are waiting.
        /// </summary>
        bool HasEvents();

        /// <summary>
        /// Takes the oldest event from the queue.
        /// </summary>
        /// <param name="data">Receives the event.</param>
        /// <returns><c>true</c> on success</returns>
        bool Dequeue(ref IMWEventData data);
    }
}
