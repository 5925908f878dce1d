/*
 * Hosts the loop of the event observer thread. DoWork sleeps on an auto-reset handle, and each
 * signal from NotifyThreadAboutNewEvent or RequestStop wakes it to drain the provider's queue into
 * the data listener. Several signals before a wake-up collapse into one, and the drain loop covers
 * them: three events sent while the thread is busy give one wake-up and three deliveries.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	public class VMxEventObserverThread : IVCWorkerThread, IDisposable
	{
		#region Event
		/// <summary>
		/// Notify when thread have been started
		/// </summary>
		public event EventHandler<IVCThreadEventArgs> ThreadEventListener;
		#endregion

		public VMxEventObserverThread(IMWEventDataListener eventListener, IMWEventQueueProvider eventQueueProvider)
		{
			// Auto-reset: each WaitOne in DoWork consumes one Set.
			_newEventAvailableEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
			_eventQueueProvider = eventQueueProvider;
			_eventListener = eventListener;

			_bRequestStop = false;
			_bIsActive = false;
		}

		~VMxEventObserverThread()
		{
			Dispose(false);
		}

		/// <summary>
		/// Runs on the thread the owner starts; it raises eThreadStarted first and eThreadFinished
		/// last through ThreadEventListener.
		/// </summary>
		public void DoWork()
		{
			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Event thread has started...");
			// Set before the started notification, so an owner released by that notification
			// already sees the thread as active.
			_bIsActive = true;

			// Notify thread is started and running
			NotifyThreadListener(this, new VCThreadEventArgs(VCThreadEventEnum.eThreadStarted));

			IMWEventData eventData = null;

			// The stop flag is checked only here, so after a stop request the queue is drained one
			// last time before the loop exits.
			while (!HaveToShutdown())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Wait for incoming events...");

				// Waiting for new event from event worker thread
				_newEventAvailableEvent.WaitOne();

				// Process event
				while (_eventQueueProvider.HasEvents())
				{
					if (!_eventQueueProvider.Dequeue(ref eventData))
					{
						VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Dequeue failed!");
						continue;
					}

					if (_eventListener != null)
					{
						VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Deliver event {0}...", eventData.ToString());
						_eventListener.OnVCEventData(eventData);
					}
				}
			}

			// Notify thread about thread is finished
			NotifyThreadListener(this, new VCThreadEventArgs(VCThreadEventEnum.eThreadFinished));
			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Event thread finished!");
			// Cleared only after eThreadFinished has been raised.
			_bIsActive = false;
		}

		/// <summary>
		/// Without the Set, a thread blocked in WaitOne with an empty queue would never see the
		/// flag.
		/// </summary>
		public void RequestStop()
		{
			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Request stopping event observer thread...");
			_bRequestStop = true;

			// Send signal to event worker thread to finish processing
			if (_newEventAvailableEvent != null)
			{
				_newEventAvailableEvent.Set();
			}
		}

		public void NotifyThreadAboutNewEvent()
		{
			// Send signal to event worker thread to continue processing
			if (_newEventAvailableEvent != null)
			{
				_newEventAvailableEvent.Set();
			}
		}

		#region Dispose pattern
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_newEventAvailableEvent != null)
				{
					_newEventAvailableEvent.Dispose();
					_newEventAvailableEvent = null;
				}
			}
		}
		#endregion

		private bool HaveToShutdown()
		{
			return _bRequestStop;
		}

		private void NotifyThreadListener(object sender, VCThreadEventArgs args)
		{
			if (ThreadEventListener != null)
			{
				ThreadEventListener(sender, args);
			}
		}

		public bool IsActive()
		{
			return _bIsActive;
		}

		#region Data members
		/// <summary>
		/// volatile so writes made by the owner's thread are seen by the worker loop, and the
		/// reverse.
		/// </summary>
		volatile bool _bRequestStop;
		volatile bool _bIsActive;

		readonly IMWEventDataListener _eventListener;
		readonly IMWEventQueueProvider _eventQueueProvider;

		/// <summary>
		/// Not readonly because Dispose nulls it; the Set calls then do nothing.
		/// </summary>
		EventWaitHandle _newEventAvailableEvent;
		#endregion
	}
}
