/*
 * Runs middleware events through one background observer thread. Callers wrap each event with a
 * ticket from the dispenser, enqueue it under a lock and signal the observer. The observer's loop
 * drains the queue through HasEvents and Dequeue and calls OnVCEventData back on this object. That
 * method hands the event to the external listener, raises VCEventTicketFinished so the ticket
 * waiter and wake-up guard see completion, and returns auto-release tickets to the dispenser.
 * StartEventOberserving must run before queued events are delivered, and blocks until the worker
 * reports it has started.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// Event observer
	/// </summary>
	public class VMxEventAsynchronousStrategy : IMWEventQueueProvider, IMWEventDataListener, IMWEventStrategy, IDisposable
	{
		private readonly VMxEventTicketWakeUpGuard _vcEventTicketWakeUpGuard;
		private readonly VMxEventTicketDispenser _vcEventTicketDispenser;

		/// <summary>
		/// Listen for event ticket being finished
		/// </summary>
		public event EventHandler<IMWEventTicket> VCEventTicketFinished;

		/// <summary>
		/// Wires the collaborators: the waiter hears of both finished tickets and tickets handed
		/// back to the dispenser. The observer thread object gets this instance as both its data
		/// listener and its queue provider, so dequeued events come back into OnVCEventData.
		/// </summary>
		public VMxEventAsynchronousStrategy(IVMxEventListener vcEventListener)
		{
			_vcObserverThreadStartedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
			_vcObserverThreadObj = new VMxEventObserverThread(this, this);
			_vcEventTicketDispenser = new VMxEventTicketDispenser();
			_vcEventTicketWaiter = new VMxEventTicketWaiter();
			_vcEventTicketWakeUpGuard = new VMxEventTicketWakeUpGuard();

			_vcEventListener = vcEventListener;
			_vcEventQueue = new VMxEventQueue();

			// Multicast handlers run in subscription order, so the waiter is notified before the
			// wake-up guard on each finished ticket.
			VCEventTicketFinished += _vcEventTicketWaiter.OnVCEventTicketFinishedEvent;
			VCEventTicketFinished += _vcEventTicketWakeUpGuard.OnVCEventTicketFinishedEvent;
			_vcEventTicketDispenser.OnEventTicketReturned += _vcEventTicketWaiter.OnVCEventTicketReturnedEvent;
		}

		/// <summary>
		/// The finalizer passes false, so it releases nothing; the wait handles are disposed only
		/// through Dispose().
		/// </summary>
		~VMxEventAsynchronousStrategy()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns false if the worker is already active, or after Dispose has cleared the started
		/// event. Otherwise it blocks the caller until the worker raises eThreadStarted, so
		/// IsActive is already true when it returns.
		/// </summary>
		public bool StartEventOberserving()
		{
			if ((_vcObserverThreadObj != null) && _vcObserverThreadObj.IsActive())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Event observer is already active");
				return false;
			}

			if (_vcObserverThreadStartedEvent == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access started event!");
				return false;
			}

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Start event observing...");

			// Subscribe before starting the thread so the eThreadStarted notification cannot be
			// raised before anyone listens.
			// Taken off first, so a restart does not add the handler a second time.
			_vcObserverThreadObj.ThreadEventListener -= OnVCThreadEvent;
			_vcObserverThreadObj.ThreadEventListener += OnVCThreadEvent;
			// Each start creates a new Thread, which is a foreground thread by default, running
			// DoWork.
			_vcObserverThread = new Thread(_vcObserverThreadObj.DoWork);
			_vcObserverThread.Start();

			// Wait until the event observer worker thread has been started
			_vcObserverThreadStartedEvent.WaitOne();

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Event observer start completed");

			return true;
		}

		/// <summary>
		/// Blocking shutdown: sets the stop flag, wakes the worker and joins it. It returns only
		/// after DoWork has drained the queue once more and raised eThreadFinished. Called from the
		/// observer thread itself, for example inside an event listener, the Join would wait on its
		/// own thread and never return.
		/// </summary>
		public bool StopEventObserving()
		{
			if ((_vcObserverThreadObj == null) || (_vcObserverThread == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access observer thread object!");
				return false;
			}

			if (!_vcObserverThreadObj.IsActive())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Event observer isn't active");
				return false;
			}

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Shutdown event observer...");

			_vcObserverThreadObj.RequestStop();
			_vcObserverThread.Join();

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Event observer shutdown completed");

			return true;
		}

		/// <summary>
		/// Non-blocking variant of StopEventObserving: it only flags the stop and wakes the worker,
		/// leaving the thread to finish on its own.
		/// </summary>
		public bool RequestStopEventObserving()
		{
			if ((_vcObserverThreadObj == null) || (_vcObserverThread == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access observer thread object!");
				return false;
			}

			if (!_vcObserverThreadObj.IsActive())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Event observer isn't active");
				return false;
			}

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "set request for Shutdown event observer...");

			_vcObserverThreadObj.RequestStop();

			return true;
		}

		/// <summary>
		/// Fire-and-forget send: the ticket is requested with auto-release, so OnVCEventData hands
		/// it back to the dispenser after delivery and the caller never holds it.
		/// </summary>
		public bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
		{
			return InsertNewEvent(new VMxEvent(nControllerId, eventType, lParam, wParam, silent), true).Succeeded;
		}

		public bool SendEventAndWaitForProcessing(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
		{
			// Requests a ticket without auto-release, so it stays out of the dispenser until this
			// method returns it after the wait; if the wait fails, the ticket is not returned.
			IVCResult<IMWEventTicket> vcResult = SendEvent(nControllerId, eventType, lParam, wParam, false, silent);
			if (!vcResult.Succeeded)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "SendEvent failed for event {0}", eventType.ToString());
				return false;
			}

			// Wait until event have been processed
			if (!WaitForEventProcessing(vcResult.Value))
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "WaitForEventProcessing failed for event {0}", eventType.ToString());
				return false;
			}

			// Return used event ticket
			if (!ReturnEventTicket(vcResult.Value))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ReturnEventTicket failed!");
				return false;
			}

			return true;
		}

		private VCResult<IMWEventTicket> SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool autoRelease, bool silent)
		{
			return InsertNewEvent(new VMxEvent(nControllerId, eventType, lParam, wParam, silent), autoRelease);
		}

		/// <summary>
		/// Leaves the blocking to the ticket waiter, which is fed by VCEventTicketFinished raised
		/// on the observer thread.
		/// </summary>
		private bool WaitForEventProcessing(IMWEventTicket ticket)
		{
			if (_vcEventTicketWaiter == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event waiter!");
				return false;
			}

			VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Wait for event ticket {0} being finished...", ticket.ToString());

			if (!_vcEventTicketWaiter.WaitForEventTickedFinished(ticket))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "WaitForEventTickedFinished failed!");
				return false;
			}

			VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Event ticket {0} have been finished.", ticket.ToString());
			return true;
		}

		/// <summary>
		/// Draws a fresh ticket for each event. OnVCEventData later reads the ticket's AutoRelease
		/// to decide whether it returns the ticket or the sender must.
		/// </summary>
		private VCResult<IMWEventTicket> InsertNewEvent(VMxEvent newEvent, bool autoRelease)
		{
			// Request new event ticket
			IMWEventTicket newEventTicket = _vcEventTicketDispenser.GetTicket(autoRelease);

			// Insert new event ticket
			return InsertNewEvent(newEvent, newEventTicket);
		}

		/// <summary>
		/// If the observer object is gone, as after Dispose, returns a default-constructed result
		/// without queuing. Otherwise the result carries the ticket and success.
		/// </summary>
		private VCResult<IMWEventTicket> InsertNewEvent(VMxEvent newEvent, IMWEventTicket newEventTicket)
		{
			if ((_vcObserverThreadObj == null) || (_vcEventTicketDispenser == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event observer thread object and/or ticket dispenser");
				return new VCResult<IMWEventTicket>();
			}

			VMxEventData eventData = new VMxEventData { Data = newEvent, Ticket = newEventTicket };

			// The lock object is static, so enqueues and dequeues of every instance serialize on
			// it.
			lock (_eventQueueLocker)
			{
				_vcEventQueue.Enqueue(eventData);
			}

			// Notify observer thread about new event
			_vcObserverThreadObj.NotifyThreadAboutNewEvent();

			return new VCResult<IMWEventTicket>(eventData.Ticket, true);
		}

		/// <summary>
		/// Reads the count without the lock; the observer loop uses it only to decide whether to
		/// call Dequeue again.
		/// </summary>
		public bool HasEvents()
		{
			return _vcEventQueue.Count > 0;
		}

		/// <summary>
		/// Always reports true; the observer loop calls it only after HasEvents returned true.
		/// </summary>
		public bool Dequeue(ref IMWEventData data)
		{
			lock (_eventQueueLocker)
			{
				data = _vcEventQueue.Dequeue();
			}

			return true;
		}

		/// <summary>
		/// Runs on the observer thread for each dequeued event, so the listener, the finished
		/// handlers and the ticket return all execute there, one event at a time. The finished
		/// event is raised before an auto-release ticket is returned, so handlers see the ticket
		/// while it is still out.
		/// </summary>
		public void OnVCEventData(IMWEventData vcEvent)
		{
			// Create VMx middleware event
			VMxEventArgs vcVmxEvent = new VMxEventArgs(vcEvent.Data);

			// Deliver VMx middleware event
			if (_vcEventListener != null)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Deliver event {0}", vcVmxEvent.Event.ToString());
				_vcEventListener.OnVCEvent(null, vcVmxEvent);
			}

			// Pass event ticket processing feedback
			if (VCEventTicketFinished != null)
			{
				VCEventTicketFinished(this, vcEvent.Ticket);
			}

			// Release ticket automatically, if requested
			if (vcEvent.Ticket.AutoRelease)
			{
				ReturnEventTicket(vcEvent.Ticket);
			}
		}

		/// <summary>
		/// The dispenser's OnEventTicketReturned is wired to the waiter in the constructor.
		/// </summary>
		private bool ReturnEventTicket(IMWEventTicket ticket)
		{
			if (_vcEventTicketDispenser == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ticket dispenser!");
				return false;
			}

			// Release ticket
			return _vcEventTicketDispenser.ReturnTicket(ticket);
		}

		#region Dispose pattern
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the managed branch does work: it disposes the started handle and the observer
		/// thread object and nulls them. After that, StartEventOberserving and InsertNewEvent
		/// report failure.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_vcObserverThreadStartedEvent != null)
				{
					_vcObserverThreadStartedEvent.Dispose();
					_vcObserverThreadStartedEvent = null;
				}

				if (_vcObserverThreadObj != null)
				{
					_vcObserverThreadObj.Dispose();
					_vcObserverThreadObj = null;
				}
			}
		}
		#endregion

		#region Event processing
		/// <summary>
		/// Only eThreadStarted releases the waiting StartEventOberserving. eThreadFinished is
		/// ignored, as is any event after Dispose has nulled the handle.
		/// </summary>
		private void OnVCThreadEvent(object sender, IVCThreadEventArgs args)
		{
			if (_vcObserverThreadStartedEvent == null)
			{
				return;
			}

			if (args.ThreadEvent == VCThreadEventEnum.eThreadStarted)
			{
				// Signal - event thread has been initialized/started
				_vcObserverThreadStartedEvent.Set();
			}
		}

		#endregion

		#region Data members

		private static readonly object _eventQueueLocker = new object();


		private readonly VMxEventQueue _vcEventQueue;

		/// <summary>
		/// Auto-reset, so each Set releases a single WaitOne in StartEventOberserving.
		/// </summary>
		private EventWaitHandle _vcObserverThreadStartedEvent;
		private VMxEventObserverThread _vcObserverThreadObj;
		private Thread _vcObserverThread;

		private readonly VMxEventTicketWaiter _vcEventTicketWaiter;

		readonly IVMxEventListener _vcEventListener;
		#endregion
	}
}
