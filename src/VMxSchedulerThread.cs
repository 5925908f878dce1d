using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	public sealed class VMxSchedulerThread : IVCWorkerThread, IDisposable
	{
        private EventWaitHandle _threadStateCommitEvent;
        private SemaphoreSlim _pauseStateFinishedSemaphore;
	
		private readonly IMWSchedulerStrategy _schedulingStrategy;
	
		private volatile VMxSchedulerState _schedulerState;
		private volatile VMxSchedulerState _schedulerStateRequested;

		private readonly IVMxEventServiceV1 _eventService;

		public event EventHandler<IVCThreadEventArgs> ThreadEventListener;

		public VMxNotifyableCounter CycleCounter { get; private set; }

		public VMxSchedulerThread(IMWSchedulerStrategy schedulingStrategy, IVMxEventServiceV1 eventService, IMWSampleDataChanged sampleDataChangeHandler)
		{
			if (schedulingStrategy == null)
			{
				throw new ArgumentNullException("schedulingStrategy", "schedulingStrategy cannot be null");
			}

			CycleCounter = new VMxNotifyableCounter(sampleDataChangeHandler);

			_threadStateCommitEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
			// Count 1, maximum 1; a Release on a full semaphore throws SemaphoreFullException,
			// caught in ReleasePauseFinishedSemaphor.
			_pauseStateFinishedSemaphore = new SemaphoreSlim(1, 1);

			_schedulingStrategy = schedulingStrategy;

			_schedulerState = VMxSchedulerState.Stopped;
			_schedulerStateRequested = VMxSchedulerState.Unknown;

			_eventService = eventService;
        }

        ~VMxSchedulerThread()
        {
            Dispose();
        }

        /*
		 * implementation for IVCWorkerThread - blocking method until thread has
		 * to stop...
		 */
        public void DoWork()
		{
			if (_schedulingStrategy == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling strategy!");
				return;
			}

			if (!_schedulingStrategy.Setup())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Setup for scheduling strategy failed!");
				return;
			}

			// Set only after Setup succeeds; until then IsActive is false and RequestState
			// refuses.
			_schedulerState = VMxSchedulerState.Run;

			NotifyThreadListener(this, new VCThreadEventArgs(VCThreadEventEnum.Start));

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Scheduling thread has started...");

			SendEvent(VMxEventTypeEnum.SchedulerStart);

			while(!HaveToShutdown())
			{
				UpdateSchedulerState();

				if (IsPaused())
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Now I have a thread break :-)");
					SendEvent(VMxEventTypeEnum.SchedulerPauseStart);
					
                    // While paused the worker blocks here; it wakes only after RequestState or
                    // RequestStop releases the slot.
                    EnterPauseStateFinishedSemaphor();

					VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Thread break finished, have to work now :-(");

                    // Gives the slot straight back so the count returns to 1 and the next Pause
                    // request can take it again.
                    ReleasePauseFinishedSemaphor();

					// If the new request is not yet stored, the state is still Pause and the
					// worker loops through Enter and Release until UpdateSchedulerState applies
					// it.
					continue;
				}

				SendEvent(VMxEventTypeEnum.SchedulerCycleStart);

				if (!_schedulingStrategy.DoScheduling())
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "DoScheduling failed!");
					// Called on the worker, where the state is Run, so no semaphore release
					// happens; the counter still counts this cycle.
					RequestStop();
				}

				SendEvent(VMxEventTypeEnum.SchedulerCycleFinished);

				// update scheduler cycle counter notifier if there is
				// a scheduling cycle to track
				if (CycleCounter != null)
				{
					CycleCounter.Increment();
				}
			}

			// Set before TearDown so RequestState is refused from here on.
			_schedulerState = VMxSchedulerState.Stopped;
			// A request that the loop no longer reached is answered, so its caller does not wait
			// forever; RequestState then reports that the state was not applied.
			_schedulerStateRequested = VMxSchedulerState.Unknown;
			_threadStateCommitEvent?.Set();

			if (!_schedulingStrategy.TearDown())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Setup for scheduling strategy failed!");
			}

			SendEvent(VMxEventTypeEnum.SchedulerStop);

			NotifyThreadListener(this, new VCThreadEventArgs(VCThreadEventEnum.Stop));

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Scheduling thread finished!");
		}

		/*
		 * Request a scheduler state change, returns true and sets flag in case of
		 * successful request.
		 * 
		 * Will return false if state change is currently pending or a state
		 * change can't be execeuted at that time (e.g. scheduling thread is
		 * not active).
		 */
        // One request at a time: a second caller waits until the first one's request is applied.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RequestState(VMxSchedulerState requestedState)
		{
            // Unknown means no request is pending; only one request may be outstanding at a time.
            if (_schedulerStateRequested != VMxSchedulerState.Unknown)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Wrn(), "State change pending (request={0})!", _schedulerStateRequested);
                return false;
            }

			if (!IsActive())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Scheduling thread is not active. Start it first!");
				return false;
			}

			// An equal state returns at once without the handshake, so nothing waits on the commit
			// event.
			if (requestedState == _schedulerState)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Current state matches requested state, no change");
				return true;
			}

			if (_threadStateCommitEvent == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No state sync object!");
				return false;
			}

			if (_eventService == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "can't access event service!");
				return false;
			}

            if (requestedState == VMxSchedulerState.Pause)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Signal thread break semaphor.");
                // The caller takes the semaphore's only slot here, so once the worker applies
                // Pause it blocks at its own Enter until a later non-Pause request releases the
                // slot.
                EnterPauseStateFinishedSemaphor();
            }
            else
            {
                // Releases only when currently paused; in any other state the count is already 1.
                CheckForPauseStateAndRelease();
            }

			VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Request Scheduler state change to {0}...", requestedState);

			// Set only after the semaphore step, so a paused worker is already free to reach
			// UpdateSchedulerState and apply it.
			_schedulerStateRequested = requestedState;

			// will return as soon a new state is set
			_threadStateCommitEvent.WaitOne();

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Scheduler state change finished");

			return _schedulerState == requestedState;
        }

		public bool IsRunning()
		{
			return _schedulerState == VMxSchedulerState.Run;
		}

		public bool IsActive()
		{
			return _schedulerState != VMxSchedulerState.Stopped && _schedulerState != VMxSchedulerState.Unknown;
		}

		public void RequestStop()
		{
            CheckForPauseStateAndRelease();
            // Bypasses the request handshake; the loop ends after the current pass.
            _schedulerState = VMxSchedulerState.Shutdown;
		}

		/*
		 * IDisposable implementation
		 */
		public void Dispose()
        {
            if (_threadStateCommitEvent != null)
            {
                _threadStateCommitEvent.Close();
                _threadStateCommitEvent = null;
            }

            if(_pauseStateFinishedSemaphore != null)
            {
                _pauseStateFinishedSemaphore.Dispose();
                _pauseStateFinishedSemaphore = null;
            }

            // Handles are closed and nulled above, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
        private bool IsPaused()
		{
			return _schedulerState == VMxSchedulerState.Pause;
		}

		private bool HaveToShutdown()
		{
			return _schedulerState == VMxSchedulerState.Shutdown;
		}

		private void UpdateSchedulerState()
		{
            // no state request
            if (_schedulerStateRequested == VMxSchedulerState.Unknown)
            {
                return;
            }

            // A state applied here still lets the rest of this pass run, so Shutdown gives one
            // more cycle before the loop check.
            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Scheduler state switched to {0}", _schedulerStateRequested);

			// got some state change request... unless a stop came in meanwhile, which wins
			if (!HaveToShutdown())
			{
				_schedulerState = _schedulerStateRequested;
			}

			// "resetting" request...
			_schedulerStateRequested = VMxSchedulerState.Unknown;

			// inform clients about change
			if (_threadStateCommitEvent != null)
			{
                _threadStateCommitEvent.Set();
            }
		}

		private void NotifyThreadListener(object sender, IVCThreadEventArgs args)
		{
			if(ThreadEventListener != null)
			{
				ThreadEventListener(sender, args);
			}
		}

        /*
         * PauseStateFinishedSemaphor - is released in RequestState-method, while a
         * requesting action is waiting for a set event in UpdateSchedulerState-method!
         * 
         * It's a closed loop put an blocking method in it will produce a dead lock!
         */
        private void EnterPauseStateFinishedSemaphor()
        {
            if(_pauseStateFinishedSemaphore == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access semaphor!");
                return;
            }

            // wait forever until someone releases semaphore from another thread
            if(!_pauseStateFinishedSemaphore.Wait(Timeout.Infinite))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Wait failed!");
                return;
            }
        }

        private void ReleasePauseFinishedSemaphor()
        {
            try
            {
                _pauseStateFinishedSemaphore.Release();
            }
            catch(SemaphoreFullException s)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), s.ToString());
            }
        }

        private void CheckForPauseStateAndRelease()
        {
            // if scheduler state is pause switch to another state causes a
            // semaphore release, because break is finsihed now...
            if (_schedulerState == VMxSchedulerState.Pause)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Thread break finished will be signaled.");
                ReleasePauseFinishedSemaphor();
            }
        }

		private bool SendEvent(VMxEventTypeEnum eventType)
		{
			if (_eventService == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event service!");
				return false;
			}
			_eventService.SendEvent(eventType);

			return true;
		}
    }
}
