/*
 * Lets a caller block until a given ticket is reported finished while the current thread's WPF
 * dispatcher keeps processing work. Finished notifications add tickets to a per-instance list
 * under a lock. WaitForEventTickedFinished polls that list by Id and pumps the dispatcher between
 * checks. Once it finds a match, it removes one matching entry. A returned-ticket notification
 * also removes an entry for that id. Tickets with Id 0 and auto-release tickets are never stored.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.Collections.ObjectModel;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxEventTicketWaiter
    {
        private Collection<IMWEventTicket> _vcReceivedFinishedEventTickets;
        /// <summary>
        /// The lock is static, so it serializes list access across all waiter instances, not only
        /// within one.
        /// </summary>
        private static readonly object _eventEventContainerLocker = new object();

        public VMxEventTicketWaiter()
        {
            _vcReceivedFinishedEventTickets = new Collection<IMWEventTicket>();
        }

        public bool WaitForEventTickedFinished(IMWEventTicket waitTicket)
        {
            if (!waitTicket.IsValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid ticket to wait for!");
                return false;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Wait for event ticket {0}...", waitTicket);
            // Each pass lets queued dispatcher work on this thread run. That includes handlers
            // that may add the awaited ticket, so the wait does not freeze the thread's message
            // processing.
            while (!IsEventTicketFinished(waitTicket))
            {
                DoEvents();
            }

            // Dropping the entry matters: if it were left in the list, a later wait on the same id
            // would succeed at once.
            RemoveFinishedEventTicket(waitTicket);
            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Event ticket {0} signaled", waitTicket);

            return true;
        }

        public void OnVCEventTicketFinishedEvent(object sender, IMWEventTicket ticket)
        {
            if (_vcReceivedFinishedEventTickets == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ticket cache!");
                return;
            }

            // Only tickets with a nonzero Id and AutoRelease false are cached.
            if (!IsValid(ticket))
            {
                return;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Ticket {0} received", ticket);
            lock (_eventEventContainerLocker)
            {
                // Duplicates are not checked. Each notification adds another entry, and each
                // removal takes out only one.
                _vcReceivedFinishedEventTickets.Add(ticket);
            }
        }

        public void OnVCEventTicketReturnedEvent(object sender, IMWEventTicket ticket)
        {
            if (!IsValid(ticket))
            {
                return;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Receive OnEventTicketReturnedEvent for ticket {0}", ticket.ToString());
            // A returned ticket's id may be issued again, so any stale finished entry for it is
            // discarded.
            RemoveFinishedEventTicket(ticket);
        }

        private bool IsEventTicketFinished(IMWEventTicket waitTicket)
        {
            if (!waitTicket.IsValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid wait ticket!");
                return false;
            }

            lock (_eventEventContainerLocker)
            {
                // Matching is by Id, so a different instance with the same number counts as
                // finished.
                foreach (var receivedTicket in _vcReceivedFinishedEventTickets)
                {
                    if (receivedTicket.Id == waitTicket.Id)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void RemoveFinishedEventTicket(IMWEventTicket ticket)
        {
            bool bFound = false;
            int i = 0;

            lock (_eventEventContainerLocker)
            {
                // The break exits before i++ runs, so i still points at the match. For example, a
                // match at index 2 leaves i at 2.
                for (i = 0; (i < _vcReceivedFinishedEventTickets.Count) && (!bFound); i++)
                {
                    if (_vcReceivedFinishedEventTickets[i].Id == ticket.Id)
                    {
                        bFound = true;
                        break;
                    }
                }

                // Only the first entry with the id is removed; any duplicates stay in the list.
                if (bFound)
                {
                    _vcReceivedFinishedEventTickets.RemoveAt(i);
                }
            }
        }

        private void DoEvents()
        {
            // Pushes a nested message loop and queues ExitFrame at Background priority. PushFrame
            // therefore returns only after pending work of higher priority has been processed.
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(ExitFrame), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Setting Continue to false ends the nested loop that PushFrame started.
        /// </summary>
        private object ExitFrame(object f)
        {
            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
            return null;
        }

        private bool IsValid(IMWEventTicket ticket)
        {
            if (!ticket.IsValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid ticket!");
                return false;
            }

            // Auto-release tickets are not tracked, so their finished notifications are ignored.
            if (ticket.AutoRelease)
            {
                return false;
            }

            return true;
        }
    }
}
