namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The OA communication service: the pipe to the OA clients, their registered events and the
    /// handshake that blocks the simulation while clients handle events.
    /// </summary>
    public interface IMWOACommService
    {
        /// <summary>
        /// The events the OA clients registered for.
        /// </summary>
        IMWOAEventCollection RegisteredEvents { get; }

        /// <summary>
        /// The middleware's own OA data dictionary entries.
        /// </summary>
        IMWOAStation OAStation { get; }

        /// <summary>
        /// Drops all registered events and releases a blocked handshake.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool UnregisterAllEvents();

        /// <summary>
        /// Releases the semaphore that lets the simulation leave the blocking state.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool SignalLeaveBlockingState();

        /// <summary>
        /// Takes the semaphore that lets the simulation leave the blocking state.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool TryLockLeaveBlockingStateSemaphor();
    }
}
