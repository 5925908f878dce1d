using System;
using System.ServiceModel;

using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// VMxEventListener.
	/// </summary>
	public class VMxEventListener : IVMxEventListener
	{
		#region Member
		private IMWComponentService	   _vcComponentService = null;
		private IMWBackendService      _backendService     = null;
		#endregion

		#region C'tor
		/// <summary>
		/// Creates a new instance of type VMxEventListener.
		/// </summary>
		public VMxEventListener()
		{
		}
		#endregion

		#region IVMxEventListener Inteface
		/// <summary>
		/// Stores the services without checking them; null services are tolerated and only make
		/// SendEventToController give up per event.
		/// </summary>
		public bool Setup(IMWComponentService vcComponentService, IMWBackendService backendService)
		{
			this._vcComponentService  = vcComponentService;
			this._backendService      = backendService;

			return true;
		}

		/// <summary>
		/// Order is fixed: internal subscribers first, then other controllers, then WCF clients. An
		/// exception from an internal subscriber or a controller stops the later steps.
		/// </summary>
		public void OnVCEvent(object sender, IVMxEventArgsV1 args)
		{
			// Internal Events
			if (this.VCEventArose != null)
			{
				this.VCEventArose(null, args);
			}

			// Send VC events to other components
			if (this.IsControllerEvent(args.Event.EventType))
			{
				// The result is ignored; failures are only traced, and WCF forwarding still runs.
				this.SendEventToController(args);
			}

			// internal events shouldn't be sent over WCF to clients
			if (!this.IsMWInternalEvent(args.Event.EventType))
			{
				// External Events
				EventHandler<IVMxEventArgsV1> wcfClientEventArose = this.WCFClientEventArose;
				if (wcfClientEventArose != null)
				{
					// Each client is called on its own, and only CommunicationException is caught, so
					// one failing WCF client cannot keep the event from the caller or the later
					// clients; other exception types still propagate.
					foreach (EventHandler<IVMxEventArgsV1> wcfClient in wcfClientEventArose.GetInvocationList())
					{
						try
						{
							wcfClient(null, args);
						}
						catch (CommunicationException ex)
						{
							SLBTracer.Text(SLBTraceLevelProvider.Err(), "Could not send event over WCF: {0}", ex);
						}
					}
				}
			}
		}
		#endregion

		#region Misc
		/// <summary>
		/// Will be raised, when a VC signal arrived via MW observer object.
		/// </summary>
		private event EventHandler<IVMxEventArgsV1> VCEventArose;

		/// <summary>
		/// Registers an observer function to the observer object in the middleware 
		/// </summary>
		/// <param name="onVCEventDelegate"></param>
		public void RegisterForEvents(EventHandler<IVMxEventArgsV1> onVCEventDelegate)
		{
			this.VCEventArose += onVCEventDelegate;
		}

		/// <summary>
		/// Deregisters an observer function to the observer object in the middleware 
		/// </summary>
		/// <param name="onVCEventDelegate"></param>
		public void UnregisterForEvents(EventHandler<IVMxEventArgsV1> onVCEventDelegate)
		{
			this.VCEventArose -= onVCEventDelegate;
		}

		/// <summary>
		/// Will be raised, when a VC signal arrived via MW observer object.
		/// </summary>
		private event EventHandler<IVMxEventArgsV1> WCFClientEventArose;

		/// <summary>
		/// Registers an observer function to the observer object in the middleware 
		/// </summary>
		/// <param name="onWCFClientEventDelegate"></param>
		public void WCFClientRegisterForEvents(EventHandler<IVMxEventArgsV1> onWCFClientEventDelegate)
		{
			this.WCFClientEventArose += onWCFClientEventDelegate;
		}

		/// <summary>
		/// Deregisters an observer function to the observer object in the middleware 
		/// </summary>
		/// <param name="onWCFClientEventDelegate"></param>
		public void WCFClientUnregisterForEvents(EventHandler<IVMxEventArgsV1> onWCFClientEventDelegate)
		{
			this.WCFClientEventArose -= onWCFClientEventDelegate;
		}

		private bool SendEventToController(IVMxEventArgsV1 args)
		{
			// If there are no controller...
			if (this._vcComponentService == null || this._backendService == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
				return false;
			}

			// ... or any backend has not joined ...
			if (!this._backendService.HasJoinedBackend())
			{
				// Not joined is a normal state, not a failure, so it is traced as info and reports
				// success.
				VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Not sending events to controller, no backend is joined yet!");
				return true;
			}

			// ... to worry about
			IMWComponentContainer components = this._vcComponentService.GetComponentList();
			if (components == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component container!");
				return false;
			}

			// Components are addressed in ascending load order, so earlier-loaded controllers
			// receive the command first.
			System.Collections.Generic.IEnumerator<IMWComponent> iterator = components.GetAscendingLoadOrderIterator();
			if (iterator == null)
			{
				VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component enumerator!");
				return false;
			}

			IMWComponent component = null;
			while (iterator.MoveNext())
			{
				// abort on null components
				component = iterator.Current;
				// A null entry aborts the whole send, so components after it in load order get
				// nothing for this event.
				if (component == null)
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component!");
					return false;
				}

				// skip the VC which raised this event
				if (component.Info.Id != args.Event.ControllerId)
				{
					// prepar and send perform command
					int VCEvent = (int)args.Event.EventType;

					// A fresh builder per component keeps each XML command holding exactly one
					// VCEvent entry.
					MWXmlPerformCommandBuilder builder = new MWXmlPerformCommandBuilder();
					// The event type travels as its numeric value, e.g. LifeBeat becomes "44",
					// followed by LParam and WParam as text.
					builder.AddPerformCommand("VCEvent", VCEvent.ToString(), args.Event.LParam.ToString(), args.Event.WParam.ToString());
					if (!component.PerformCommand(builder.GetXmlPerfomCommand()))
					{
						VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send perform command to {0}!", component.Info.Name);
						// The first rejected command stops delivery to all remaining components.
						return false;
					}
				}
			}

			return true;
		}

		#region Helpers
		/// <summary>
		/// Only these event types are mirrored to other controllers; every other type stays local
		/// and with WCF clients.
		/// </summary>
		private bool IsControllerEvent(VMxEventTypeEnum eventType)
		{
			bool ret = false;
			switch (eventType)
			{
				case VMxEventTypeEnum.ControllerAppReset: // 23, DelayTime elapsed or Controller Reset
				case VMxEventTypeEnum.PowerTransition:    // 29, Power Transition detected in VC (created by VMx_Read VM_POWER_STAT)
				case VMxEventTypeEnum.PowerControl:       // 30, Powe.state changing   (created by VMx_Read VM_POWER_CHANGE_FLAG)

				case VMxEventTypeEnum.PreReadState:       // 32
				case VMxEventTypeEnum.LifeBeat:           // 44, raised every 0.5 sec, contains the value of the CPU time in ms (ch. 4.2)
				case VMxEventTypeEnum.Multimedia:         // 45, can contain an multimedia message string(ch. 4.2)
				{
					ret = true;
				}
				break;

			}
			return ret;
		}

		/// <summary>
		/// Connection, shutdown and alarm events and the scheduler's cycle events are kept inside the
		/// middleware and never reach WCF clients.
		/// </summary>
		private bool IsMWInternalEvent(VMxEventTypeEnum eventType)
		{
			switch (eventType)
			{
				case VMxEventTypeEnum.Connected:
				case VMxEventTypeEnum.Disconnected:
				case VMxEventTypeEnum.ConnectionLost:
				case VMxEventTypeEnum.ShutdownRequest:
				case VMxEventTypeEnum.Alarm_Start:
				case VMxEventTypeEnum.Alarm_Stop:
				case VMxEventTypeEnum.Alarm_Update:
				case VMxEventTypeEnum.SchedulerCycleStart:
				case VMxEventTypeEnum.SchedulingComponentCycleDone:
				case VMxEventTypeEnum.SchedulerCycleFinished:
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		#endregion
	}
}
