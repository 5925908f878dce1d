using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Hands out unique ticket numbers (starting at 1) and takes them back for reuse.
    /// </summary>
    public interface IMWTicketDispenser
    {
        /// <summary>
        /// Gets a free ticket number.
        /// </summary>
        IVCResult<uint> GetTicket();

        /// <summary>
        /// Returns a ticket number for reuse; false if it was never handed out or is already free.
        /// </summary>
        /// <param name="nTicket">The ticket number.</param>
        bool ReturnTicket(uint nTicket);

        /// <summary>
        /// Forgets all tickets; numbering starts again at 1.
        /// </summary>
        void Reset();
    }
}
