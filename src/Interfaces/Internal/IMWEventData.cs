namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One queued event together with its ticket.
    /// </summary>
    public interface IMWEventData
    {
        /// <summary>
        /// The ticket of the event.
        /// </summary>
        IMWEventTicket Ticket { get; }

        /// <summary>
        /// The event itself.
        /// </summary>
        IVMxEventV1 Data { get; }
    }
}
