/*
 * Runs a scheduling strategy on its own worker thread and offers start, stop, pause and continue
 * controls, along with cycle-count and status queries. StartScheduling builds a new strategy and
 * worker object from the settings, subscribes to the worker's thread events, starts the thread and
 * blocks until OnVCThreadEvent sees Thread_Start and signals the shared auto-reset event.
 * StopScheduling broadcasts a stop event, asks the worker to stop and joins its thread. Pause and
 * continue both go through ChangeSchedulingState. The service-running flag is kept apart from the
 * scheduler thread's state.
 */
using System;
using System.Threading;
using System.Linq;
using System.ServiceModel;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// With a single instance context, every call shares this one object, so its thread fields and
	/// flags are shared across callers.
	/// </summary>
	[MWErrorBehaviorAttribute(typeof(MWServiceErrorHandler))]
	[ServiceBehavior(IgnoreExtensionDataObject = true, IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single)]
	public sealed class VMxSchedulingService :
		IMWSchedulingService,
		IVMxService,
		IVMxEventListener,
		IDisposable
	{
		private readonly IMWSchedulingSettings _schedulingSettings;

		private IMWSchedulerStrategy _schedulingStrategy;

		private VMxSchedulerThread _schedulerThreadObj;

		private Thread _schedulerThread;

		/// <summary>
		/// With auto-reset, one Set releases one waiter and then clears itself, so each
		/// StartScheduling waits for a fresh start signal.
		/// </summary>
		private EventWaitHandle _threadStartEvent;

		private readonly IMWServiceProvider _serviceProvider;

		private bool _isServiceRunning;

		public VMxSchedulingService(IMWSchedulingSettings schedulingSettings,
			IMWServiceProvider serviceProvider)
		{
			_threadStartEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
			_schedulingSettings = schedulingSettings;
			_serviceProvider = serviceProvider;
			StopRequested = false;
			PauseRequested = false;
		}

		~VMxSchedulingService()
		{
			Dispose();
		}

		public long CycleCounter
		{
			get
			{
				// Returns 0 both when no worker has been set up and when its counter is missing,
				// so a caller cannot tell either case from a real count of zero.
				if (_schedulerThreadObj == null || _schedulerThreadObj.CycleCounter == null)
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access cycle counter");
					return 0;
				}
				return _schedulerThreadObj.CycleCounter.Count;
			}
		}

		public bool StopRequested { get; private set; }

		public bool PauseRequested { get; private set; }

		public bool IsRunning
		{
			get
			{
				if (_schedulerThreadObj == null)
				{
					return false;
				}
				return _schedulerThreadObj.IsRunning();
			}
		}

		public bool IsActive
		{
			get
			{
				if (_schedulerThreadObj == null)
				{
					return false;
				}
				return _schedulerThreadObj.IsActive();
			}
		}

		public IMWComponent CurrentScheduledComponent => _schedulingStrategy?.CurrentScheduledElement;

		public void ResetCycleCounter()
		{
			if (_schedulerThreadObj != null)
			{
				_schedulerThreadObj.CycleCounter.Reset();
			}
		}

		public bool StartScheduling()
		{
			// An already active worker is left untouched and is not rebuilt.
			if (_schedulerThreadObj != null
				&& _schedulerThreadObj.IsActive())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Scheduler is already active");
				return false;
			}
			// SetupSchedulingThread replaces both the strategy and the worker object on every
			// call, so a start that follows a stop runs on new objects.
			if (!SetupSchedulingThread() || _schedulerThread == null || _schedulerThreadObj == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SetupSchedulerThread failed!");
				return false;
			}
			// The handler is attached before the thread starts so that the Thread_Start event
			// cannot be raised before anyone is listening, which would leave WaitOne below
			// blocked.
			_schedulerThreadObj.ThreadEventListener += OnVCThreadEvent;
			_schedulerThread.Start();
			// The caller stays blocked here until the worker reports that it has started.
			_threadStartEvent.WaitOne();
			return true;
		}

		public bool StopScheduling()
		{
			if (_serviceProvider?.EventService == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}
			if (_schedulerThread == null || _schedulerThreadObj == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling thread/object");
				return false;
			}
			if (!_schedulerThreadObj.IsActive())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Scheduler isn't active");
				return false;
			}
			// StopRequested is true only while the stop event is sent and Join waits for the
			// worker thread to finish.
			StopRequested = true;
			_serviceProvider.EventService.SendEvent(VMxEventTypeEnum.Scheduling_Stop);
			_schedulerThreadObj.RequestStop();
			_schedulerThread.Join();
			StopRequested = false;
			return true;
		}

		public bool PauseScheduling()
		{
			// PauseRequested is raised only for the length of the state request and is reset
			// whatever the result.
			PauseRequested = true;
			var changed = ChangeSchedulingState(VMxSchedulerState.Pause);
			PauseRequested = false;
			return changed;
		}

		public bool ContinueScheduling()
		{
			return ChangeSchedulingState(VMxSchedulerState.Run);
		}

		public void Dispose()
		{
			if (_threadStartEvent != null)
			{
				_threadStartEvent.Close();
				// After this is set to null, OnVCThreadEvent ignores any later thread events.
				_threadStartEvent = null;
			}
			if (_schedulerThreadObj != null)
			{
				_schedulerThreadObj.Dispose();
			}
			GC.SuppressFinalize(this);
		}

		private bool ChangeSchedulingState(VMxSchedulerState state)
		{
			if (_schedulerThreadObj == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling thread");
				return false;
			}
			if (!_schedulerThreadObj.RequestState(state))
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "RequestState {0} failed!", state);
				return false;
			}
			return true;
		}

		private bool SetupSchedulingThread()
		{
			_schedulingStrategy = VMxSchedulerStrategyFactory.CreateSchedulingStrategy(_schedulingSettings);
			try
			{
				_schedulerThreadObj = new VMxSchedulerThread(_schedulingStrategy,
					_serviceProvider?.EventService,
					_serviceProvider?.SampleDataChangedCallback);
				if (_schedulerThreadObj == null)
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to create scheduling thread object!");
					return false;
				}
			}
			catch (ArgumentNullException e)
			{
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "VCSchedulerThread Exception: {0}", e.Message);
				return false;
			}
			_schedulerThread = new Thread(_schedulerThreadObj.DoWork);
			if (_schedulerThread == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to create scheduling thread!");
				return false;
			}
			return true;
		}

		private void OnVCThreadEvent(object sender, IVCThreadEventArgs args)
		{
			if (_threadStartEvent == null)
			{
				return;
			}
			switch (args.ThreadEvent)
			{
				case VCThreadEventEnum.Thread_Start:
					_threadStartEvent.Set();
					break;
			}
		}

		public IVCResult<uint> GetMaximumPeriodNumber()
		{
			var schedulingElements = _schedulingSettings.GetSchedulingElements();
			if (schedulingElements == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to access scheduling elements!");
				return new VCResult<uint>();
			}
			uint maxPeriod = 0;
			// This takes the largest Period. For periods 10, 40 and 20, maxPeriod ends at 40, and
			// an empty set gives 0, which is still reported as success.
			for (var i = 0; i < schedulingElements.Count(); i++)
			{
				if (schedulingElements.ElementAt(i).Period > maxPeriod)
				{
					maxPeriod = schedulingElements.ElementAt(i).Period;
				}
			}
			return new VCResult<uint>(maxPeriod, true);
		}

		public bool IsServiceRunning()
		{
			return _isServiceRunning;
		}

		/// <summary>
		/// This only sets the flag. It does not start the scheduler thread.
		/// </summary>
		public bool StartService()
		{
			_isServiceRunning = true;
			return true;
		}

		public bool StopService()
		{
			_isServiceRunning = false;
			return true;
		}

		/// <summary>
		/// Events that arrive through this listener cause no action.
		/// </summary>
		public void OnVCEvent(object sender, IVMxEventArgsV1 args)
		{
		}
	}
}
