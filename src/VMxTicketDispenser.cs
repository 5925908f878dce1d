/*
 * Hands out unsigned ticket numbers starting at 1, reusing returned tickets before issuing new
 * ones. A counter holds the next never-issued number and a stack holds returned tickets. GetTicket
 * pops the most recently returned ticket, or else takes the counter value and increments it.
 * ReturnTicket accepts only numbers below the counter that are not already on the stack. The lock
 * object is static, so all instances serialize on it even though each has its own counter and
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxTicketDispenser : IMWTicketDispenser
    {
        private static readonly object _ticketListOperationLocker = new object();
        private uint _nextFreeTicket;
        /// <summary>
        /// Last in, first out: the most recently returned ticket is handed out next.
        /// </summary>
        private Stack<uint> _freeTickets;    

        public VMxTicketDispenser()
        {
            _freeTickets = new Stack<uint>();
            Reset();
        }

        public IVCResult<uint> GetTicket()
        {
            var cachedTicket = CheckAndGetChachedTicket();
            if (cachedTicket.Succeeded)
            {
                return cachedTicket;
            }

            return new VCResult<uint>(GenerateFreeTicket(), true);
        }

        /// <summary>
        /// For example, after tickets 1, 2 and 3 are issued, returning 2 succeeds. Returning 2
        /// again fails as already free, and returning 0 or 4 fails as never issued.
        /// </summary>
        public bool ReturnTicket(uint nTicket)
        {
            if (!IsValidTicket(nTicket))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid Ticket!");
                return false;
            }

            lock (_ticketListOperationLocker)
            {
                if (IsKnownFreeTicket(nTicket))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Ticket can only be returned one time!");
                    return false;
                }

                _freeTickets.Push(nTicket);
            }

            return true;
        }

        /// <summary>
        /// Invalidates all outstanding tickets, because the valid range shrinks to empty until new
        /// ones are issued.
        /// </summary>
        public void Reset()
        {
            lock (_ticketListOperationLocker)
            {
                _nextFreeTicket = 1;
                _freeTickets.Clear();
            }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "VCTicketGenerator: NextFreeTicket={0}, FreeTicketCount={1}",
                _nextFreeTicket, _freeTickets.Count);
        }

        private bool IsValidTicket(uint nTicket)
        {
            // With _nextFreeTicket at 4, only 1 to 3 are valid. Zero is never a ticket.
            return (nTicket > 0 && nTicket < _nextFreeTicket);
        }

        /// <summary>
        /// Increments inside the lock so that concurrent callers never receive the same number.
        /// </summary>
        private uint GenerateFreeTicket()
        {
            uint freeTicket = 0;
            lock (_ticketListOperationLocker)
            {
                freeTicket = _nextFreeTicket;
                _nextFreeTicket++;
            }
 
            return freeTicket;
        }

        /// <summary>
        /// Returns a failed result when the stack is empty, which makes GetTicket fall back to the
        /// counter.
        /// </summary>
        private VCResult<uint> CheckAndGetChachedTicket()
        {
            var vmxResult = new VCResult<uint>();

            if (_freeTickets == null)
            {
                return vmxResult;
            }

            lock (_ticketListOperationLocker)
            {
                if (_freeTickets.Count > 0)
                {
                    return new VCResult<uint>(_freeTickets.Pop(), true);
                }
            }

            return vmxResult;
        }

        private bool IsKnownFreeTicket(uint nTicket)
        {
            // Linear scan of the stack. ReturnTicket calls this while holding the lock.
            return _freeTickets != null && _freeTickets.Contains(nTicket);
        }
    }
}
