/*
 * Lets a caller register an action to run once when a given event ticket finishes.
 * WakeUpOnTicketFinished validates the ticket and stores the action in a dictionary keyed by
 * ticket; OnVCEventTicketFinishedEvent, shaped as an event handler, looks the ticket up, runs its
 * action and then drops the entry. Tickets never registered are ignored by the handler, and each
 * ticket can hold only one pending action.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Collections.Generic;

namespace Siemens.VirtualPlatform.Middleware
{
    internal class VMxEventTicketWakeUpGuard
    {
        /// <summary>
        /// Maps each registered ticket to its wake-up action; lookups use the ticket's own equality
        /// and hash code.
        /// </summary>
        private readonly Dictionary<IMWEventTicket, Action> _wakeUpClientContainer;
        public VMxEventTicketWakeUpGuard()
        {
            _wakeUpClientContainer = new Dictionary<IMWEventTicket, Action>();
        }
        /// <summary>
        /// Checks run in order: action present, ticket valid, dictionary present, then insertion,
        /// and the first failure is logged and returns false. The ticket must not be null, because
        /// IsValid calls a method on it before any container call could report a null key.
        /// </summary>
        public bool WakeUpOnTicketFinished(IMWEventTicket ticket, Action wakeUpAction)
        {
            if (wakeUpAction == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No weakup action provided!");
                return false;
            }
            if (!IsValid(ticket))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid ticket to wake up the client!");
                return false;
            }
            if (_wakeUpClientContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ticket cache!");
                return false;
            }
            if (!InsertNewWakeUpTicket(ticket, wakeUpAction))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't insert ticket {0}!", ticket);
                return false;
            }
            return true;
        }
        private bool InsertNewWakeUpTicket(IMWEventTicket ticket, Action wakeUpAction)
        {
            // A second registration for the same ticket is refused here, so the earlier action
            // stays in place.
            if (IsKnownTicket(ticket))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Ticket {0} is inserted already!", ticket);
                return false;
            }
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate key and
                // ArgumentNullException on a null key; both become a false return.
                _wakeUpClientContainer.Add(ticket, wakeUpAction);
            }
            catch (ArgumentNullException exception)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", exception.ToString());
                return false;
            }
            catch (ArgumentException exception)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentException: {0}", exception.ToString());
                return false;
            }
            return true;
        }
        private bool RemoveWakeUpTicket(IMWEventTicket ticket)
        {
            if (!IsKnownTicket(ticket))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Ticket {0} is unkonwn!", ticket);
                return false;
            }
            try
            {
                _wakeUpClientContainer.Remove(ticket);
            }
            catch (ArgumentNullException exception)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", exception.ToString());
                return false;
            }
            return true;
        }
        public void OnVCEventTicketFinishedEvent(object sender, IMWEventTicket ticket)
        {
            if (_wakeUpClientContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ticket cache!");
                return;
            }
            if (!IsValid(ticket))
            {
                return;
            }
            // Unregistered tickets return without logging, so the handler only acts on tickets
            // passed to WakeUpOnTicketFinished.
            if (!IsKnownTicket(ticket))
            {
                return;
            }
            var result = GetActionForTicket(ticket);
            if (!result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ticket action!");
                return;
            }
            {
                // The action runs before its entry is removed; if it throws, the exception leaves
                // this method and the ticket stays registered.
                Action action = result.Value;
                action.Invoke();
            }
            // Removal makes each wake-up fire at most once per registration; a later finish event
            // for the same ticket finds no entry.
            if (!RemoveWakeUpTicket(ticket))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to remove ticket {0}!", ticket);
                return;
            }
        }
        /// <summary>
        /// The indexer throws KeyNotFoundException for a missing ticket, which becomes an
        /// unsuccessful result instead of propagating.
        /// </summary>
        private IVCResult<Action> GetActionForTicket(IMWEventTicket ticket)
        {
            if (_wakeUpClientContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access client container!");
                return new VCResult<Action>();
            }
            Action action = null;
            try
            {
                action = _wakeUpClientContainer[ticket];
            }
            catch (KeyNotFoundException exception)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "KeyNotFoundException: {0}", exception.ToString());
                return new VCResult<Action>();
            }
            return new VCResult<Action>(value: action, succeeded: true);
        }
        private bool IsValid(IMWEventTicket ticket)
        {
            if (!ticket.IsValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid ticket!");
                return false;
            }
            return true;
        }
        /// <summary>
        /// A null dictionary or a null key both yield false, the latter through the caught
        /// ArgumentNullException from ContainsKey.
        /// </summary>
        private bool IsKnownTicket(IMWEventTicket ticket)
        {
            if (_wakeUpClientContainer == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access client container!");
                return false;
            }
            bool result = false;
            try
            {
                result = _wakeUpClientContainer.ContainsKey(ticket);
            }
            catch (ArgumentNullException exception)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", exception.ToString());
                return false;
            }
            return result;
        }
    }
}
