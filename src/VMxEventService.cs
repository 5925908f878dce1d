/*
 * Routes middleware events to a synchronous or an asynchronous dispatch strategy, both built on
 * one shared listener, and relays listener events to one WCF callback client. The SendEvent and
 * SendEventAndWaitForProcessing overloads fill in defaults (controller 0, parameters 0, not
 * silent) and end in two five-argument methods that pick the strategy by event type. StartService
 * sets up the listener from the provider's component and backend services, then starts observing
 * through the asynchronous strategy; StopService stops it. After Dispose nulls the asynchronous
 * strategy, sends, StartService and StopService trace an error and return false.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware
{
  /// <summary>
  /// Single instance mode means one object serves every WCF caller, so _wcfClient holds one channel
  /// for all of them and a later Subscribe replaces an earlier one.
  /// </summary>
  [ServiceBehavior(IgnoreExtensionDataObject = true, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
  [MWErrorBehavior(typeof (MWServiceErrorHandler))]
  public class VMxEventService : IMWEventService, IVMxEventServiceV1, IDisposable, IVMxService, IVMxEventListener
  {
    /// <summary>
    /// The listener is shared by both strategies and by every registration method, so events sent
    /// through either strategy reach the same subscribers.
    /// </summary>
    private readonly VMxEventSynchronalStrategy _vcSynchronalEventStrategy;
    /// <summary>
    /// Not readonly because Dispose sets it to null, and that null is what the send and start/stop
    /// methods test for.
    /// </summary>
    private VMxEventAsynchronousStrategy _vcAsynchronousEventStrategy;
    private readonly VMxNativeDllEventHandler _vcNativeDllEventHandler;

    private readonly IMWServiceProvider _serviceProvider;
    private readonly VMxEventListener _vcEventListener;

    /// <summary>
    /// Changed only by StartService on success and StopService on success.
    /// </summary>
    private bool _vcServiceRunning;

    /// <summary>
    /// Callback channel of the current WCF subscriber, or null when there is none, in which case
    /// OnWCFClientEvent sends nothing.
    /// </summary>
    private IVMxEventServiceCallbackV1 _wcfClient;

    public VMxEventService(IMWServiceProvider serviceProvider)
    {
      _vcServiceRunning = false;

      _serviceProvider = serviceProvider;

      _vcEventListener = new VMxEventListener();

      _vcSynchronalEventStrategy = new VMxEventSynchronalStrategy(_vcEventListener);
      _vcAsynchronousEventStrategy = new VMxEventAsynchronousStrategy(_vcEventListener);

      // The native DLL handler is built with this service and is what ComponentEventSender hands
      // out.
      _vcNativeDllEventHandler = new VMxNativeDllEventHandler(this);
    }

    /// <summary>
    /// Dispose(false) returns at once, so the finalizer releases nothing; only an explicit Dispose
    /// disposes the asynchronous strategy.
    /// </summary>
    ~VMxEventService()
    {
      Dispose(false);
    }

    public IMWComponentEventSender ComponentEventSender
    {
      get { return _vcNativeDllEventHandler; }
    }

    public bool SendEvent(VMxEventTypeEnum eventType)
    {
      return SendEvent(eventType, 0, 0);
    }

    public bool SendEventAndWaitForProcessing(VMxEventTypeEnum eventType)
    {
      return SendEventAndWaitForProcessing(eventType, 0, 0);
    }

    /// <summary>
    /// Defaults to controller 0 and a non-silent event.
    /// </summary>
    public bool SendEvent(VMxEventTypeEnum eventType, uint lParam, uint wParam)
    {
      return SendEvent(eventType, lParam, wParam, false);
    }

    public bool SendEvent(VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
    {
      return SendEvent(0, eventType, lParam, wParam, silent);
    }

    public bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam)
    {
        return SendEvent(nControllerId, eventType, lParam, wParam, false);
    }

    public bool SendEventAndWaitForProcessing(VMxEventTypeEnum eventType, uint lParam, uint wParam)
    {
        return SendEventAndWaitForProcessing(0, eventType, lParam, wParam, false);
    }

    public bool SendEventAndWaitForProcessing(VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
    {
      return SendEventAndWaitForProcessing(0, eventType, lParam, wParam, silent);
    }

    /// <summary>
    /// Takes the same arguments and reaches the same method as the four-argument
    /// SendEventAndWaitForProcessing overload.
    /// </summary>
    public bool SendEventSilentAndWaitForProcessing(
      VMxEventTypeEnum eventType,
      uint lParam,
      uint wParam,
      bool silent)
    {
      return SendEventAndWaitForProcessing(0, eventType, lParam, wParam, silent);
    }

    /// <summary>
    /// Both strategies must exist even though only one is used; for example SchedulerCycleStart
    /// goes to the synchronous strategy, and any type not listed in IsSynchronalEvent goes to the
    /// asynchronous one.
    /// </summary>
    public bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
    {
      if (_vcSynchronalEventStrategy == null || _vcAsynchronousEventStrategy == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event strategy!");
        return false;
      }
      if (!IsSynchronalEvent(eventType))
        return _vcAsynchronousEventStrategy.SendEvent(nControllerId, eventType, lParam, wParam, silent);
      return _vcSynchronalEventStrategy.SendEvent(nControllerId, eventType, lParam, wParam, silent);
    }

    /// <summary>
    /// Same choice of strategy as SendEvent, but calls the strategy's waiting variant.
    /// </summary>
    public bool SendEventAndWaitForProcessing(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
    {
      if (_vcSynchronalEventStrategy == null || _vcAsynchronousEventStrategy == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event strategy!");
        return false;
      }
      if (!IsSynchronalEvent(eventType))
        return _vcAsynchronousEventStrategy.SendEventAndWaitForProcessing(nControllerId, eventType, lParam, wParam, silent);
      return _vcSynchronalEventStrategy.SendEventAndWaitForProcessing(nControllerId, eventType, lParam, wParam, silent);
    }

    public void RegisterForEvents(EventHandler<IVMxEventArgsV1> onVCEventDelegate)
    {
      if (_vcEventListener == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event listener!");
      }
      else
      {
        _vcEventListener.RegisterForEvents(onVCEventDelegate);
      }
    }

    public void UnregisterForEvents(EventHandler<IVMxEventArgsV1> onVCEventDelegate)
    {
      if (_vcEventListener == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event listener!");
      }
      else
      {
        _vcEventListener.UnregisterForEvents(onVCEventDelegate);
      }
    }

    /// <summary>
    /// Passes to the listener's separate WCF-client registration method rather than
    /// RegisterForEvents.
    /// </summary>
    public void WCFClientRegisterForEvents(EventHandler<IVMxEventArgsV1> onWCFClientEventDelegate)
    {
      if (_vcEventListener == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event listener!");
      }
      else
      {
        _vcEventListener.WCFClientRegisterForEvents(onWCFClientEventDelegate);
      }
    }

    public void WCFClientUnregisterForEvents(EventHandler<IVMxEventArgsV1> onWCFClientEventDelegate)
    {
      if (_vcEventListener == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event listener!");
      }
      else
      {
        _vcEventListener.WCFClientUnregisterForEvents(onWCFClientEventDelegate);
      }
    }

    /// <summary>
    /// Takes the calling WCF client's callback channel; the client then gets every event that the
    /// listener hands to WCF clients.
    /// </summary>
    public void Subscribe()
    {
      if (OperationContext.Current == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access OperationContext.");
        return;
      }
      _wcfClient = OperationContext.Current.GetCallbackChannel<IVMxEventServiceCallbackV1>();
      // Removing the handler before adding it keeps a repeated Subscribe from leaving
      // OnWCFClientEvent registered twice.
      WCFClientUnregisterForEvents(OnWCFClientEvent);
      WCFClientRegisterForEvents(OnWCFClientEvent);
    }

    public void Unsubscribe()
    {
      WCFClientUnregisterForEvents(OnWCFClientEvent);
      _wcfClient = null;
    }

    private void OnWCFClientEvent(object sender, IVMxEventArgsV1 args)
    {
      // The event is read before the try, so only failures while building or sending the message
      // lead to the subscription being dropped.
      IVMxEventV1 vcEvent = args.Event;
      try
      {
        // A new VMxEvent is built from the interface's fields before it goes over the callback
        // channel.
        _wcfClient?.OnVCEvent(new VMxEvent(vcEvent.ControllerId, vcEvent.EventType, vcEvent.LParam, vcEvent.WParam, vcEvent.IsSilent));
      }
      catch (Exception ex)
      {
        // A client gone without Unsubscribe (Mono's channel throws IOException): drop its subscription.
        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not send event to WCF client, subscription dropped: {0}", ex.Message);
        // Unsubscribe removes this handler and clears the channel, so later events are not sent to
        // that client until it subscribes again.
        Unsubscribe();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The null check makes repeated Dispose calls harmless, and disposing false does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposing || _vcAsynchronousEventStrategy == null)
        return;
      _vcAsynchronousEventStrategy.Dispose();
      _vcAsynchronousEventStrategy = null;
    }

    /// <summary>
    /// Only the types listed below return true; every other type, including any added later, falls
    /// through and is handled asynchronously.
    /// </summary>
    private bool IsSynchronalEvent(VMxEventTypeEnum eventType)
    {
      var isSynchronal = false;
      switch (eventType)
      {
        case VMxEventTypeEnum.StartSetFaultMemory:
        case VMxEventTypeEnum.ResetFaultMemory:
        case VMxEventTypeEnum.SetPI_PO_Disable:
        case VMxEventTypeEnum.SimulationModeChanged:
        case VMxEventTypeEnum.SaoVerboseOutputChanged:
        case VMxEventTypeEnum.LicenseCheckResult:
        case VMxEventTypeEnum.DeviceSimulationInfo:
        case VMxEventTypeEnum.QmChanged:
        case VMxEventTypeEnum.QmFileChanged:
        case VMxEventTypeEnum.QmAgreementStatusChanged:
        case VMxEventTypeEnum.EcmChanged:
        case VMxEventTypeEnum.KeyStateChanged:
        case VMxEventTypeEnum.OnlinePropertyChanged:
        case VMxEventTypeEnum.LicenseCheckOnOff:
        case VMxEventTypeEnum.SinumikServiceStatus:
        case VMxEventTypeEnum.BackgroundTaskProcessingFinished:
        case VMxEventTypeEnum.LicenseExpired:
        case VMxEventTypeEnum.LicenseAlmostExpired:
        case VMxEventTypeEnum.LicenseServerComm:
        case VMxEventTypeEnum.LicenseRenewed:
        case VMxEventTypeEnum.LicenseServerTempValid:
        case VMxEventTypeEnum.LicenseServerValid:
        case VMxEventTypeEnum.LicenseInvalid:
        case VMxEventTypeEnum.StartDownload:
        case VMxEventTypeEnum.CancelExport:
        case VMxEventTypeEnum.IsdpSettings:
        case VMxEventTypeEnum.OEMPropertyChanged:
        case VMxEventTypeEnum.OMSStateChanged:
        // The scheduler's cycle events are handled on its own thread, in step with the cycle:
        // listeners read CurrentScheduledComponent, pace real time and stall the cycle for clients.
        case VMxEventTypeEnum.SchedulerCycleStart:
        case VMxEventTypeEnum.SchedulingComponentCycleDone:
        case VMxEventTypeEnum.SchedulerCycleFinished:
          isSynchronal = true;
          break;
      }
      return isSynchronal;
    }

    /// <summary>
    /// The checks run in order: already running, provider, listener; then the listener is set up
    /// before observing starts.
    /// </summary>
    public bool StartService()
    {
      if (IsServiceRunning())
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is already running!");
        return false;
      }
      if (_serviceProvider == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider!");
        return false;
      }
      if (_vcEventListener == null)
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event listener!");
        return false;
      }
      _vcEventListener.Setup(_serviceProvider.ComponentService, _serviceProvider.BackendService);
      // If observing fails, the listener has already been set up but the running flag stays false,
      // so a retry calls Setup again.
      if (!StartEventOberserving())
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartEventOberserving failed!");
        return false;
      }
      _vcServiceRunning = true;
      return true;
    }

    /// <summary>
    /// Does not check whether the service is running; the result is whatever the asynchronous
    /// strategy reports.
    /// </summary>
    public bool StopService()
    {
      if (!StopEventObserving())
      {
        VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StopEventObserving failed!");
        return false;
      }
      _vcServiceRunning = false;
      return true;
    }

    /// <summary>
    /// Empty: this class receives no events through this member; events reach clients through the
    /// listener registrations instead.
    /// </summary>
    public void OnVCEvent(object sender, IVMxEventArgsV1 args)
    {
    }

    public bool IsServiceRunning()
    {
      return _vcServiceRunning;
    }

    /// <summary>
    /// Only the asynchronous strategy is started or stopped here; the synchronous strategy has no
    /// start or stop step in this class.
    /// </summary>
    private bool StartEventOberserving()
    {
      if (_vcAsynchronousEventStrategy != null)
        return _vcAsynchronousEventStrategy.StartEventOberserving();
      VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access asynchronous event strategy!");
      return false;
    }

    private bool StopEventObserving()
    {
      if (_vcAsynchronousEventStrategy != null)
        return _vcAsynchronousEventStrategy.StopEventObserving();
      VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access asynchronous event strategy!");
      return false;
    }
  }
}
