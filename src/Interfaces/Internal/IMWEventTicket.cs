namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Ticket handed out for one queued event; it identifies the event until it is processed.
    /// </summary>
    public interface IMWEventTicket
    {
        /// <summary>
        /// Ticket number; 0 is the empty ticket.
        /// </summary>
        uint Id { get; }

        /// <summary>
        /// Whether the ticket is returned automatically once its event has been delivered.
        /// </summary>
        bool AutoRelease { get; }

        /// <summary>
        /// Whether the ticket is not the empty ticket.
        /// </summary>
        bool IsValid();
    }
}
