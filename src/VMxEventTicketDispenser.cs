/*
 * Issues and takes back numbered event tickets. VMxEventTicket is a small value identified by its
 * Id, where Id 0 marks the empty, invalid ticket. VMxEventTicketDispenser draws ids from a
 * VMxTicketDispenser and wraps each one with its AutoRelease flag. When a ticket is handed back,
 * it raises OnEventTicketReturned first and only then returns the id to the inner dispenser. That
 * order lets subscribers clear any state they keep for that id before the id can be issued again.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Globalization;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxEventTicket : IMWEventTicket
    {
        public uint Id { get; private set; }
        public bool AutoRelease { get; private set; }

        public VMxEventTicket(uint id, bool autoRelease)
        {
            Id = id;
            AutoRelease = autoRelease;
        }

        public static IMWEventTicket Empty
        {
            // Each read builds a new instance, but all of them compare equal through Equals
            // because they share Id 0.
            get { return new VMxEventTicket(0, false); }
        }

        public bool IsValid()
        {
            // Id 0 is reserved for Empty, so any ticket with that id is rejected by the waiter.
            return !(Id == 0);
        }

        /// <summary>
        /// Tickets with the same Id are the same ticket, so a finished ticket reported as another
        /// instance still finds the entries kept for it.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMWEventTicket other = obj as IMWEventTicket;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant culture keeps the text the same on every machine; it is used in trace
            // output.
            return string.Format(
                CultureInfo.InvariantCulture,
                "VMxEventTicket: Id={0}, AutoRelease={1}",
                Id.ToString(CultureInfo.InvariantCulture),
                AutoRelease.ToString());
        }
    }

    public class VMxEventTicketDispenser
    {
        private VMxTicketDispenser _ticketDispenser;

        public event EventHandler<IMWEventTicket> OnEventTicketReturned;

        public VMxEventTicketDispenser()
        {
            _ticketDispenser = new VMxTicketDispenser();
        }

        public IMWEventTicket GetTicket(bool autoRelease)
        {
            if (_ticketDispenser == null)
            {
                // Callers get Empty (Id 0), which IsValid reports as invalid, instead of an
                // exception.
                return VMxEventTicket.Empty;
            }

            return new VMxEventTicket(_ticketDispenser.GetTicket().Value, autoRelease);
        }

        public bool ReturnTicket(IMWEventTicket ticket)
        {
            if (_ticketDispenser == null)
            {
                return false;
            }

            // Handlers run before the id is released. A subscriber such as the waiter's
            // OnVCEventTicketReturnedEvent can therefore drop its cached entry for this id before
            // the id could be handed out again.
            if (OnEventTicketReturned != null)
            {
                OnEventTicketReturned(this, ticket);
            }

            // The success flag comes from the inner dispenser, which decides whether the id was
            // accepted back.
            return _ticketDispenser.ReturnTicket(ticket.Id);
        }

        public void Reset()
        {
            if (_ticketDispenser != null)
            {
                _ticketDispenser.Reset();
            }
        }
    }
}
