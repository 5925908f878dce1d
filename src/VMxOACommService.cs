/*
 * Bridges an OA client on a named pipe with the simulation's event flow, and runs as one shared
 * WCF service object. The constructor builds a pipeline: the pipe connector feeds a command
 * parser, the parser feeds the command interpreter, and the interpreter's responses return through
 * a responder that calls Send and so the connector again. When OnVCEvent is called, it sends each
 * simulation event to handlers that release, lock or wait on named semaphores shared with the
 * processes named in the field comments. HandleEvents can block the calling thread until a
 * continue or leave-blocking-state signal arrives. Job lists of joined clients go to all
 * components as perform commands. StartService must be called before the pipe listens, and Dispose
 * unregisters the event handler before it disposes the semaphores.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;

using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.OA;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF use one object for every call, so all fields below,
    /// including the semaphores and the running flag, are shared by every client call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, IgnoreExtensionDataObject = true)]
    [MWErrorBehaviorAttribute(typeof(MWServiceErrorHandler))]
    public class VMxOACommService : IMWOACommService, IVMxService, IVMxEventListener, IDisposable
    {
        /// <summary>
        /// Pipe endpoint: StartService calls Listen, StopService calls RequestStop, and Send writes
        /// every interpreter response through it.
        /// </summary>
        private readonly SVCCPipeConnector _connector;
        private readonly VMxOAEventManager _oaEventManager;
        private readonly VMxOAStation _oaStation;
        private readonly VMxOACommandInterpreter _oaCommandInterpreter;
        /// <summary>
        /// Shared by the interpreter, which receives it in the constructor, and by the job-list
        /// methods, which read client session ids and job lists from it.
        /// </summary>
        private readonly IMWOAClientManager _oaClientManager;
        private readonly IMWServiceProvider _serviceProvider;
        /// <summary>
        /// Built only at the end of InitializeEventSynchronizationObjects, so it stays null when
        /// any earlier create or lock step there fails.
        /// </summary>
        private VCMultipleSemaphoreHandler _oaMultipleSemHandlers;
        private VCSemaphore _oaReadySignalSemaphore;    // From VCIdeOA to VCIdeSim and VCIdeVis and VCSitc
        private VCSemaphore _oaWaitForEventsSemaphore;  // From VCIdeOA to VCIdeSim
        private VCSemaphore _oaSimulationErrorSemaphore;// From VCIdeOA to VCIdeSim
        private VCSemaphore _oaContinueSimulationSemaphore; // From VCIdeSim to VCIdeOA
        private VCSemaphore _oaSimulationLeaveBlockingStateSignalSemaphore;     // From VCIdeOa to VCIdeSim
        /// <summary>
        /// Set and cleared only by StartService and StopService, so it shows the last call made,
        /// not whether the connector is really listening.
        /// </summary>
        private bool _vcServiceRunning;
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposedValue = false;


        // --------------------------------------------------------------------
        // Public methods
        // --------------------------------------------------------------------
        public VMxOACommService(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            IResponse commandResponder = new VMxOACommandResponder(Send);   // *must* always be same instance!

            _oaClientManager = new VMxOAClientManager();
            // The interpreter and the parser get the same responder, so every command answer goes
            // out through Send.
            _oaCommandInterpreter = new VMxOACommandInterpreter(commandResponder, serviceProvider, _oaClientManager); // command -> response
            IExecuteCommands commandParser = new CommandParser(_oaCommandInterpreter, commandResponder);                   // pipeline protocol -> command
            // The responder reaches the connector only through Send, which reads _connector at the
            // moment it is called, so this field must be set before any response is sent.
            _connector = new SVCCPipeConnector(commandParser, VMxOADefinitions.PipeName, VMxOADefinitions.StreamBuffSize, VMxOADefinitions.PipeSize);                             // ipc client

            // With a null serviceProvider the conditional access passes null for the data
            // dictionary service instead of throwing.
            _oaStation = new VMxOAStation(serviceProvider?.DataDictionaryAccessService); // constructs _oaStation as IOAStation interface
            _oaEventManager = new VMxOAEventManager(_oaStation, serviceProvider);   // constructs first registered event - so must be constructed AFTER _oaStation

            _vcServiceRunning = false;

            // Each semaphore gets a fixed name, so every process that uses the same name gets the
            // same object; the field comments give the direction of each signal.
            _oaReadySignalSemaphore = new VCSemaphore("VC_OA_READY_SIGNAL");
            _oaWaitForEventsSemaphore = new VCSemaphore("VC_OA_WAIT_FOR_EVENTS");
            _oaSimulationErrorSemaphore = new VCSemaphore("VC_OA_SIMULATION_ERROR");
            _oaContinueSimulationSemaphore = new VCSemaphore("VC_OA_CONTINUE_SIMULATION");
            _oaSimulationLeaveBlockingStateSignalSemaphore = new VCSemaphore("VC_OA_SIMULATION_LEAVEBLOCKINGSTATE");

            // Order matters: the semaphores are created and partly locked first, the error and
            // leave-blocking ones are locked next, and only then are events subscribed. Every
            // return value is discarded, so a failure shows only in the trace.
            InitializeEventSynchronizationObjects();
            ResetErrorEventSynchronizationObjects();
            RegisterForEvents();
        }


        /// <summary>
        /// The event manager is assigned in the constructor, so the conditional access only matters
        /// if construction did not finish.
        /// </summary>
        public IMWOAEventCollection RegisteredEvents => _oaEventManager?.RegisteredEvents;


        public IMWOAStation OAStation => _oaStation;


        /// <summary>
        /// Exposes the same interpreter instance that the pipe parser feeds, not a separate one.
        /// </summary>
        public IVMxOACommandServiceV1 OACommandService => _oaCommandInterpreter;


        public bool StartService()
        {
            // The check reads only the flag, so a start after a failed StopService is still
            // refused while the flag stays true.
            if (IsServiceRunning())
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Service is already running!");
                return false;
            }
            if (_connector == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access connector!");
                return false;
            }

            // Listen returns nothing that is checked here, so the flag becomes true as soon as
            // Listen returns.
            _connector.Listen();

            VMxBTracer.Trace(BTraceLevel.Inf, "OACommService has been started.");
            _vcServiceRunning = true;

            return true;
        }


        /// <summary>
        /// There is no running check: calling it when stopped still asks the connector to stop. The
        /// flag is cleared even when RequestStop returns false, and that result is what the caller
        /// gets.
        /// </summary>
        public bool StopService()
        {
            if (_connector == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access connector!");
                return false;
            }

            bool requestResult = _connector.RequestStop();

            VMxBTracer.Trace(BTraceLevel.Inf, "OACommService has stopped.");
            _vcServiceRunning = false;

            return requestResult;
        }


        public bool IsServiceRunning()
        {
            return _vcServiceRunning;
        }


        /// <summary>
        /// Clears the registered events, then locks the wait-for-events semaphore so OA blocks
        /// again. Next it releases the leave-blocking semaphore so a thread waiting in
        /// WaitForSimulationContinue can return, then tries to lock that semaphore again so the
        /// signal does not stay for a later wait. Each step stops at the first failure and leaves
        /// the later steps undone.
        /// </summary>
        public bool UnregisterAllEvents()
        {
            RegisteredEvents.RemoveAll();

            if (!TryLockWaitForEventsSemaphore())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaWaitForEventsSemaphore.GetName());
                return false;
            }

            if (!SignalLeaveBlockingState())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaWaitForEventsSemaphore.GetName());
                return false;
            }

            if (!TryLockLeaveBlockingStateSemaphor())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaSimulationLeaveBlockingStateSignalSemaphore.GetName());
                return false;
            }

            return true;
        }


        // --------------------------------------------------------------------
        // IEventListener methods
        // --------------------------------------------------------------------
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // A null args or null Event is traced and ignored, so the switch never reads a null
            // event.
            if (args == null || args.Event == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.VCEventTypeSimuPIEStarted:
                {
                    // The own dynamic data dictionary is created before the station is
                    // initialized; both results are ignored.
                    InitilializeMyDataDictionary();
                    InitializeOAStation();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeSimuPIEStopped:
                case VMxEventTypeEnum.VCEventTypeSimuStop:
                {
                    // Both stop events release the ready semaphore; see SignalOACommServiceReady
                    // for when the release is skipped.
                    SignalOACommServiceReady();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeOccuredEventsToInformOA:
                {
                    // Can block this event thread until the simulation side signals continue or
                    // leave-blocking-state.
                    HandleEvents();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeSimuAsyncTest:
                {
                    // The error state is set first, then the leave-blocking semaphore is released,
                    // so a thread blocked in HandleEvents wakes with the error already flagged.
                    SetOAErrorState();
                    SignalLeaveBlockingState();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeSimuAsyncTestEnded:
                {
                    // Locks the error and leave-blocking semaphores again, returning them to the
                    // state the constructor leaves them in.
                    ResetErrorEventSynchronizationObjects();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeSingleStepAdvanced:
                {
                    // Catalogs from the backend config are loaded before the job lists are sent
                    // again for every known client.
                    InitializeNotOwnedDataDictionaries();
                    RegisterAllJobLists();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeStepMoveOut:
                {
                    // Cached dictionaries are closed and every registered event is dropped when
                    // the step is left.
                    UnloadNotOwnedDataDictionaries();
                    RegisteredEvents.RemoveAll();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeOAClientJoined:
                {
                    // LParam is used as the session id of the client that joined or left.
                    RegisterJobListIfJoined(args.Event.LParam);
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeOAClientLeft:
                {
                    UnregisterJobListIfJoined(args.Event.LParam);
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeSimuError:
                {
                    SetOAErrorState();
                    break;
                }
                case VMxEventTypeEnum.VCEventTypeSimuLicenseFailure:
                {
                    // Withdraws the job lists of every known client.
                    UnregisterAllJobLists();
                    break;
                }
                // The listed events fall through to default and are ignored, the same as any event
                // type not named here.
                case VMxEventTypeEnum.VCEventTypeSimuLoading:
                case VMxEventTypeEnum.VCEventTypeSimuLoaded:
                case VMxEventTypeEnum.VCEventTypeSimuStartProgress:
                case VMxEventTypeEnum.VCEventTypeSimuStarted:
                case VMxEventTypeEnum.VCEventTypeSimuCancelRequest:
                case VMxEventTypeEnum.VCEventTypeSimuStopProgress:
                case VMxEventTypeEnum.VCEventTypeSimuUnloading:
                default:
                {
                    return;
                }
            }
        }


        /// <summary>
        /// Unlike RegisterAllJobLists, this keeps going after a client fails and ignores each
        /// result, so one failure does not stop the others from being unregistered.
        /// </summary>
        private void UnregisterAllJobLists()
        {
            if (_oaClientManager == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "No client manager!");
                return;
            }

            IVCResult<Collection<uint>> allClientResult = _oaClientManager.GetAllClients();
            if (!allClientResult.Succeeded)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "GetAllClients failed!");
                return;
            }

            foreach (uint sessionId in allClientResult.Value)
            {
                UnregisterJobListIfJoined(sessionId);
            }
        }


        private bool SignalOACommServiceReady()
        {
            if (_oaReadySignalSemaphore == null)
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can't access signal semaphor!");
                return false;
            }

            // Release is called only when Create reports exists as false. When the semaphore
            // already exists, the method returns true without releasing it.
            if (!_oaReadySignalSemaphore.Create(1, 1, out bool exists))
            {
                VMxBTracer.Text(BTraceLevel.Err, "can not create {0}", _oaReadySignalSemaphore.GetName());
                return false;
            }

            if (!exists)
            {
                if (!_oaReadySignalSemaphore.Release())
                {
                    VMxBTracer.Text(BTraceLevel.Err, "can not release {0}", _oaReadySignalSemaphore.GetName());
                    return false;
                }
            }

            VMxBTracer.Trace(BTraceLevel.Inf, "OAComm service has been signaled.");
            return true;
        }


        /// <summary>
        /// Public so UnregisterAllEvents and the async-test branch can wake a thread blocked in
        /// WaitForSimulationContinue.
        /// </summary>
        public bool SignalLeaveBlockingState()
        {
            if (_oaSimulationLeaveBlockingStateSignalSemaphore == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access leave blocking state semaphor!");
                return false;
            }

            return _oaSimulationLeaveBlockingStateSignalSemaphore.Release();
        }


        /// <summary>
        /// Together with SignalLeaveBlockingState, this is used in UnregisterAllEvents to release
        /// and then take back the leave-blocking signal.
        /// </summary>
        public bool TryLockLeaveBlockingStateSemaphor()
        {
            if (_oaSimulationLeaveBlockingStateSignalSemaphore == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access leave blocking state semaphor!");
                return false;
            }

            return _oaSimulationLeaveBlockingStateSignalSemaphore.TryLock();
        }


        private bool TryLockWaitForEventsSemaphore()
        {
            if (_oaWaitForEventsSemaphore == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access wait for object semaphor!");
                return false;
            }

            return _oaWaitForEventsSemaphore.TryLock();
        }


        /// <summary>
        /// Its result only reaches OnVCEvent, which ignores it.
        /// </summary>
        private bool InitializeOAStation()
        {
            if (_oaStation == null)
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can't access oa station!");
                return false;
            }

            return _oaStation.Initialize();
        }


        /// <summary>
        /// Any failure returns false right away, so the semaphores after the failing one are never
        /// created and the multi-wait handler is never built.
        /// </summary>
        private bool InitializeEventSynchronizationObjects()
        {
            //
            // Synchronization OA -> VC
            //

            if (!_oaWaitForEventsSemaphore.Create(0, 1))
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not create {0} semaphore!", _oaWaitForEventsSemaphore.GetName());
                return false;
            }

            // /!\ The blocking "OA is waiting for Idle" state is only getting resolved by a event submission from VC!
            if (!_oaWaitForEventsSemaphore.TryLock())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaWaitForEventsSemaphore.GetName());
                return false;
            }

            //
            // Synchronization VC -> OA
            //

            if (!_oaContinueSimulationSemaphore.Create(0, 1))
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not create {0} semaphore!", _oaContinueSimulationSemaphore.GetName());
                return false;
            }

            // Locked at once, like the wait-for-events semaphore, so the first
            // WaitForSimulationContinue blocks until the simulation side releases it.
            if (!_oaContinueSimulationSemaphore.TryLock())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaContinueSimulationSemaphore.GetName());
                return false;
            }

            // The error and leave-blocking semaphores are only created here. The constructor locks
            // them next through ResetErrorEventSynchronizationObjects.
            if (!_oaSimulationErrorSemaphore.Create(0, 1))
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not create {0} semaphore!", _oaSimulationErrorSemaphore.GetName());
                return false;
            }

            if (!_oaSimulationLeaveBlockingStateSignalSemaphore.Create(0, 1))
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not create {0} semaphore!", _oaSimulationLeaveBlockingStateSignalSemaphore.GetName());
                return false;
            }

            // Handle order is continue first, leave-blocking second. WaitForSimulationContinue
            // only checks whether the wait succeeded, not which handle fired.
            _oaMultipleSemHandlers = new VCMultipleSemaphoreHandler(new[] { _oaContinueSimulationSemaphore.GetWaitHandle(), _oaSimulationLeaveBlockingStateSignalSemaphore.GetWaitHandle() });

            return true;
        }


        /// <summary>
        /// Both locks are attempted even when the first fails. The result is false if either lock
        /// failed.
        /// </summary>
        private bool ResetErrorEventSynchronizationObjects()
        {
            if (_oaSimulationErrorSemaphore == null || _oaSimulationLeaveBlockingStateSignalSemaphore == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access semaphore!");
                return false;
            }

            bool returnValue = true;

            if (!_oaSimulationErrorSemaphore.TryLock())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaSimulationErrorSemaphore.GetName());
                returnValue = false;
            }

            if (!_oaSimulationLeaveBlockingStateSignalSemaphore.TryLock())
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can not lock {0} semaphore!", _oaSimulationLeaveBlockingStateSignalSemaphore.GetName());
                returnValue = false;
            }

            return returnValue;
        }


        /// <summary>
        /// Releasing the error semaphore is the only effect. It is used for SimuError and
        /// SimuAsyncTest.
        /// </summary>
        private bool SetOAErrorState()
        {
            if (!_oaSimulationErrorSemaphore.Release())
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Invalid event args!");
                return false;
            }

            return true;
        }


        /// <summary>
        /// This is the responder's callback, so every answer from the interpreter goes out through
        /// the pipe here.
        /// </summary>
        private bool Send(string response)
        {
            return _connector.Send(response);
        }


        private bool HandleEvents()
        {
            // Check if EventsServiceis should be blocked based on Preloading, GreySnap, Run etc. 
            // work around to block while no events are processed
            IMWSchedulingService schedulingService = _serviceProvider?.BackendServiceProvider?.SchedulingService;
            if (schedulingService == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access scheduling service!");
                return false;
            }

            // Controller events are collected before the answer check, so HasEventsToAnswer sees
            // this cycle's events.
            if (!_oaEventManager.CollectControllerEvents())
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't collect controller events!");
                return false;
            }

            // OA is notified only when there are events to answer and neither stop nor pause is
            // requested. Example: with events pending and StopRequested true, there is no release
            // and no wait; the events are cleared and true is returned.
            if (_oaEventManager.HasEventsToAnswer() && !schedulingService.StopRequested && !schedulingService.PauseRequested)
            {
                VMxBTracer.Trace(BTraceLevel.Inf, "Client events available, notify him...");

                // A failed release is only traced, and the method still goes on to wait.
                if (!_oaWaitForEventsSemaphore.Release())
                {
                    VMxBTracer.Text(BTraceLevel.Err, "Can not release {0} semaphore!", _oaWaitForEventsSemaphore.GetName());
                }

                // Synchronization: VCIdeSim will transfer all controller events.
                WaitForSimulationContinue();

                VMxBTracer.Trace(BTraceLevel.Inf, "Client say continue, let's do it.");
            }

            // Occurred events are cleared on every path that gets here, including cycles where OA
            // was not notified, so those events are dropped.
            _oaEventManager.ClearOcurredEvents();

            return true;
        }


        /// <summary>
        /// Returns when either the continue semaphore or the leave-blocking semaphore is signalled;
        /// the result says only whether the wait succeeded.
        /// </summary>
        private bool WaitForSimulationContinue()
        {
            if (!_oaMultipleSemHandlers.HasHandlesToWaitFor())
            {
                VMxBTracer.Trace(BTraceLevel.Err, "No handles to wait for. initialization failed?");
                return false;
            }

            VCResult<int> handle = _oaMultipleSemHandlers.WaitAny();
            if (!handle.Succeeded)
            {
                VMxBTracer.Text(BTraceLevel.Err, "Wait Error while waiting for multiple semaphores!");
            }

            return handle.Succeeded;
        }


        private bool RegisterForEvents()
        {
            if (_serviceProvider == null || _serviceProvider.EventService == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access event service!");
                return false;
            }

            // Subscribes the event manager's handler, not this class's OnVCEvent; Dispose passes
            // the same handler to UnregisterForEvents.
            _serviceProvider.EventService.RegisterForEvents(_oaEventManager.OnVCEvent);

            return true;
        }


        private void InitializeNotOwnedDataDictionaries()
        {
            if (_serviceProvider?.DataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access service!");
                return;
            }

            IVCResult<VCDictionary<string, string>> dataDictionaryResult = ReadDataDictionariesFromXml();
            if (!dataDictionaryResult.Succeeded)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Could not read entries from xml!");
                return;
            }

            // Go through all cataloges
            foreach (var catalogEntry in dataDictionaryResult.Value)
            {
                if (!_serviceProvider.DataDictionaryAccessService.CreateAndCacheDataDictionary(catalogEntry.Key, catalogEntry.Value))
                {
                    VMxBTracer.Text(BTraceLevel.Err, "Could not add dataDictionary {0} - {1}!", catalogEntry.Key, catalogEntry.Value);
                    return;
                }
            }
        }


        /// <summary>
        /// If the backend service or its config file is missing, it returns the newly constructed
        /// result unchanged. Otherwise the catalog reader parses the current backend's config file.
        /// </summary>
        private IVCResult<VCDictionary<string, string>> ReadDataDictionariesFromXml()
        {
            var dataDictionaryResult = new VCResult<VCDictionary<string, string>>();

            if (_serviceProvider?.BackendService == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access service!");
                return dataDictionaryResult;
            }

            // What is the current backend's config file?
            IVCResult<string> configFileResult = _serviceProvider.BackendService.GetCurrentBackendConfigFile();
            if (!configFileResult.Succeeded)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Could not get config file of backend!");
                return dataDictionaryResult;
            }
            string configFile = configFileResult.Value;

            var reader = new VMxOAXMLCatalogSettingReader();
            return reader.ReadDataDictionaryEntries(configFile);
        }


        /// <summary>
        /// Going by the call names, it closes every cached dictionary except dynamic ones, so the
        /// dictionary from InitilializeMyDataDictionary is kept when a step is left.
        /// </summary>
        private void UnloadNotOwnedDataDictionaries()
        {
            if (_serviceProvider?.DataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Cannot access service!");
                return;
            }

            if (!_serviceProvider.DataDictionaryAccessService.CloseDataDictionariesExceptDynamic())
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Could not close cached dictionaries!");
                return;
            }
        }


        /// <summary>
        /// Creates the dynamic dictionary and its shared memory under the fixed catalog name, using
        /// "SVCC" as the first argument.
        /// </summary>
        private void InitilializeMyDataDictionary()
        {
            const string catalogName = "OA_SVCC";

            if (_serviceProvider?.DataDictionaryAccessService == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Cannot access service!");
                return;
            }
            if (!_serviceProvider.DataDictionaryAccessService.CreateDynamicDataDictionaryAndCreateSharedMemory("SVCC", catalogName))
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Could not create my dataDictionary!");
                return;
            }
        }


        /// <summary>
        /// Stops at the first client whose registration fails, so clients earlier in the collection
        /// stay registered and later ones do not.
        /// </summary>
        private bool RegisterAllJobLists()
        {
            if (_oaClientManager == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access client manager!");
                return false;
            }

            IVCResult<Collection<uint>> allClientsResult = _oaClientManager.GetAllClients();
            if (!allClientsResult.Succeeded)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't read registered clients!");
                return false;
            }

            foreach (uint sessionId in allClientsResult.Value)
            {
                if (!RegisterJobListIfJoined(sessionId))
                {
                    VMxBTracer.Text(BTraceLevel.Err, "Failed to register job list for client {0}!", sessionId);
                    return false;
                }
            }

            return true;
        }


        private bool RegisterJobListIfJoined(uint sessionId)
        {
            return PerformJobListCommandIfJoined("RegisterJobList", sessionId);
        }


        private bool UnregisterJobListIfJoined(uint sessionId)
        {
            return PerformJobListCommandIfJoined("UnregisterJobList", sessionId);
        }


        /// <summary>
        /// Checks run in order: no clients returns true, a missing service returns false, and no
        /// joined backend returns true without sending. Example: client 5 joins before a backend is
        /// joined, so nothing is sent; a later SingleStepAdvanced calls RegisterAllJobLists and
        /// sends it then. HasClients checks for any client, not for this sessionId.
        /// </summary>
        private bool PerformJobListCommandIfJoined(string command, uint sessionId)
        {
            if (_oaClientManager == null)
            {
                VMxBTracer.Trace(BTraceLevel.Err, "Can't access client manager!");
                return false;
            }

            if (!_oaClientManager.HasClients())
            {
                VMxBTracer.Trace(BTraceLevel.Inf, "No clients, no joblist operation.");
                return true;
            }

            if (_serviceProvider == null || _serviceProvider.ComponentService == null || _serviceProvider.BackendService == null) 
            { 
                VMxBTracer.Text(BTraceLevel.Err, "Can't access service provider!"); 
                return false; 
            }

            if (!_serviceProvider.BackendService.HasJoinedBackend())
            {
                VMxBTracer.Trace(BTraceLevel.Inf, "No backend joined -> skip job list operation.");
                return true;
            }

            IVCResult<string> dataResult = _oaClientManager.GetJobList(sessionId);
            if (!dataResult.Succeeded)
            {
                VMxBTracer.Text(BTraceLevel.Err, "Can't read job lists!");
                return false;
            }

            // send to components
            var commandTool = new MWPerformCommandTool(_serviceProvider.ComponentService);
            if (!commandTool.SendPerformCommandToAllComponents(command, dataResult.Value))
            {
                VMxBTracer.Text(BTraceLevel.Err, "Failed to perform operation for job list {0}!", dataResult.Value);
                return false;
            }

            return true;
        }


        /// <summary>
        /// After disposal every semaphore field is null, so methods with null checks trace and
        /// return false instead of using a disposed semaphore.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Events no longer reach the event manager, whose semaphores go below.
                    _serviceProvider?.EventService?.UnregisterForEvents(_oaEventManager.OnVCEvent);
                    if (_oaReadySignalSemaphore != null)
                    {
                        _oaReadySignalSemaphore.Dispose();
                        _oaReadySignalSemaphore = null;
                    }
                    if (_oaWaitForEventsSemaphore != null)
                    {
                        _oaWaitForEventsSemaphore.Dispose();
                        _oaWaitForEventsSemaphore = null;
                    }
                    if (_oaSimulationErrorSemaphore != null)
                    {
                        _oaSimulationErrorSemaphore.Dispose();
                        _oaSimulationErrorSemaphore = null;
                    }
                    if (_oaContinueSimulationSemaphore != null)
                    {
                        _oaContinueSimulationSemaphore.Dispose();
                        _oaContinueSimulationSemaphore = null;
                    }
                    if (_oaSimulationLeaveBlockingStateSignalSemaphore != null)
                    {
                        _oaSimulationLeaveBlockingStateSignalSemaphore.Dispose();
                        _oaSimulationLeaveBlockingStateSignalSemaphore = null;
                    }
                }

                disposedValue = true;
            }
        }


        // Code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
    }
}
