/*
 * Wraps the middleware's component, scheduling, event and clean-up services as bool-returning
 * steps for the session state machine. Each method checks that the provider and the service it
 * needs are not null. It then delegates one call and turns any failure into false after writing a
 * trace, so callers only branch on the bool. Component, event and clean-up calls use the main
 * provider, scheduling uses the backend provider, and the S7-DOS query uses neither.
 */
using Siemens.VirtualCommisioning.Utilities;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;


namespace Siemens.VirtualPlatform.Middleware
{
	// this class offers functions to handle the states of the session state machine
	public class MWSessionStateTools
	{
		// constructor
		public MWSessionStateTools(IMWServiceProvider serviceProvider, IMWBackendServiceProvider backendServiceProvider)
		{
			// Either provider may be null; each method checks this on every call, and the
			// constructor does not reject it.
			_serviceProvider = serviceProvider;
			_backendServiceProvider = backendServiceProvider;
		}

		// starts all components
		public bool StartMachine()
		{
			if ((_serviceProvider == null) || (_serviceProvider.ComponentService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}

			VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Entering StartMachine");
			// A false from StartComponents is traced as an error and passed on as false.
			if (!_serviceProvider.ComponentService.StartComponents())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartComponents failed!");
				return false;
			}

			return true;
		}


		// continues scheduling
		public bool ContinueScheduling()
		{
			if ((_backendServiceProvider == null) || (_backendServiceProvider.SchedulingService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}

			if (!_backendServiceProvider.SchedulingService.ContinueScheduling())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ContinueScheduling failed!");
				return false;
			}

			return true;
		}


		// starts scheduling
		public bool StartScheduling()
		{
			if ((_backendServiceProvider == null) || (_backendServiceProvider.SchedulingService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}

			if (!_backendServiceProvider.SchedulingService.StartScheduling())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartScheduling failed!");
				return false;
			}

			return true;
		}


		// stops scheduling
		public bool StopScheduling()
		{
			if ((_backendServiceProvider == null) || (_backendServiceProvider.SchedulingService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}

			if (!_backendServiceProvider.SchedulingService.StopScheduling())
			{
				// Unlike the other steps, a failed stop is traced only as a warning because the
				// scheduler may already be stopped; the caller still gets false.
				VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "StopScheduling failed - probably already stopped!");
				return false;
			}

			return true;
		}


		// sends an event and waits for its acknowledgement
		public bool SendEventAndWaitForAcknowledge(VMxEventTypeEnum eventType)
		{
			if ((_serviceProvider == null) || (_serviceProvider.EventService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider!");
				return false;
			}

			// The service's result is returned as is, so a failed or unacknowledged event gives
			// false without any trace from this class.
			return _serviceProvider.EventService.SendEventAndWaitForProcessing(eventType);
		}


		// cleans all components
		public bool Clean()
		{
			if ((_serviceProvider == null) || (_serviceProvider.ComponentProcessService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
				return false;
			}

			if (!_serviceProvider.ComponentProcessService.Clean())
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Clean failed!");
				return false;
			}

			return true;
		}


		// reads the the life simulation state via S7-DOS class
		public bool IsS7DOSSimulationActive()
		{
			// A new S7-DOS client is created on every call.
			VMxS7DOSClient s7DOSClient = new VMxS7DOSClient();
			IVCResult<bool> isLifeSimOn = s7DOSClient.IsSimulationStateOn();

			// A failed read also returns false, so callers can tell "not active" from "unreadable"
			// only by the error trace.
			if (!isLifeSimOn.Succeeded)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read simulation state!");
				return false;
			}

			return isLifeSimOn.Value;
		}

		// sends an Error occurred - Load Application Event
		public bool SendErrorOccurredLoadApplicationEvent()
		{
			// This and the next two senders go through SendEvent, which calls
			// EventService.SendEvent rather than SendEventAndWaitForProcessing.
			return SendEvent(VMxEventTypeEnum.ErrorOccurred);
		}


		// sends an Unlicensed event
		public bool SendUnlicensedEvent()
		{
			return SendEvent(VMxEventTypeEnum.Unlicensed);
		}


		// sends a MainApplicationLoaded Event
		public bool SendMainApplicationLoadedEvent()
		{
			return SendEvent(VMxEventTypeEnum.MainApplicationLoaded);
		}


		// sends an event
		private bool SendEvent(VMxEventTypeEnum eventType)
		{
			if ((_serviceProvider == null) || (_serviceProvider.EventService == null))
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event service!");
				return false;
			}

			if (!_serviceProvider.EventService.SendEvent(eventType))
			{
				// The event type name goes into the trace so the event that failed can be
				// identified.
				VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send {0} event!", eventType.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Set once in the constructor and possibly null, which is why every method checks them.
		/// </summary>
		private readonly IMWServiceProvider _serviceProvider;
		private readonly IMWBackendServiceProvider _backendServiceProvider;
	}	// class

}	// namespace
