/*
 * Runs named procedures through a processor that exists only between a ProcedureSetup and a
 * ProcedureTeardown event. Setup builds one procedure provider shared by a new processor and a new
 * event trigger, then registers the trigger's handler with the event service. Teardown unregisters
 * that handler and drops both objects. Until Setup succeeds, and again after Teardown,
 * ExecuteProcedure returns false.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxProcedureService : IMWProcedureService, IVMxEventListener
    {
        #region Constructors
        /// <summary>
        /// Only stores the services; nulls are detected later, when Setup or Teardown runs.
        /// </summary>
        public VMxProcedureService(IMWComponentService componentService,
                                   IMWBackendService backendService,
                                   IMWBackendServiceProvider backendServiceProvider,
                                   IVMxStateOperationManagerV1 stateOperationManager,
                                   IMWOACommService oaCommService,
                                   IMWNCUPerformanceService performanceService,
                                   IMWEventService eventService)
        {
            _componentService = componentService;
            _backendServiceProvider = backendServiceProvider;
            _stateOperationManager = stateOperationManager;
            _backendService = backendService;
            _oaCommService = oaCommService;
            _performanceService = performanceService;
            _eventService = eventService;
        }
        #endregion Constructors

        /// <summary>
        /// Returns false when no processor exists, that is before a successful Setup or after
        /// Teardown.
        /// </summary>
        public bool ExecuteProcedure(string procedure)
        {
            if (null == _vcProcedureProcessor)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(),
                             "Can't access procedure processor!");
                return false;
            }

            return _vcProcedureProcessor.ExecuteProcedure(procedure);
        }

        #region IMWComponentProcedureService Members

        /// <summary>
        /// Setup and Teardown failures are only traced; every other event type is ignored.
        /// </summary>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.ProcedureSetup:
                    if (!Setup())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(),
                                         "Service setup failed!");
                    }
                    break;
                case VMxEventTypeEnum.ProcedureTeardown:
                    if (!Teardown())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err(),
                                         "Service teardown failed!");
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion IMWComponentProcedureService Members

        # region private methods
        #region Private Methods
        private bool Setup()
        {
            bool result = false;
            // Only these three are checked; the other services are passed on to the new objects as
            // they are.
            if (null == _backendServiceProvider ||
                null == _backendServiceProvider.SchedulingService ||
                null == _eventService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(),
                                 "Can't access service!");
                result = false;
            }
            else
            {
                // The processor and the event trigger share this one provider instance.
                VCProcedureProvider procedureProvider = new VCProcedureProvider(this._componentService, this._backendService);

                IMWProcedureTools procedureTools = new VMxProcedureTools(_componentService,
                                                                          _backendServiceProvider.SchedulingService,
                                                                          this._oaCommService);

                this._vcProcedureProcessor = new VCProcedureProcessor(procedureProvider,
                                                                      procedureTools,
                                                                      this._componentService,
                                                                      this._stateOperationManager,
                                                                      this._performanceService);

                _vcProcedureEventTrigger = new VCProcedureEventTrigger(procedureProvider,
                                                                         this._stateOperationManager,
                                                                         this._backendService);
                // Registration comes last, once the processor and trigger both exist.
                _eventService.RegisterForEvents(_vcProcedureEventTrigger.OnVCEvent);

                result = true;
            }
            return result;
        }
        /// <summary>
        /// Both fields are cleared even when the event service is missing, so ExecuteProcedure
        /// fails after any Teardown.
        /// </summary>
        private bool Teardown()
        {
            bool failed = false;
            if (null == _eventService)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access event service!");
                // failed is inverted on return, so true here makes the method return false.
                failed = true;
            }
            else if (null != _vcProcedureEventTrigger)
            {
                // Skipped when Setup never created a trigger; the method then still returns true.
                this._eventService.UnregisterForEvents(_vcProcedureEventTrigger.OnVCEvent);
            }
            this._vcProcedureProcessor = null;
            this._vcProcedureEventTrigger = null;

            return !failed;
        }
        #endregion Private Methods
        #endregion private methods

        #region Data

        /// <summary>
        /// Non-null only between a successful Setup and the next Teardown.
        /// </summary>
        VCProcedureProcessor _vcProcedureProcessor; 
        VCProcedureEventTrigger _vcProcedureEventTrigger; 
    
        readonly IVMxStateOperationManagerV1 _stateOperationManager; 
        readonly IMWComponentService _componentService; 
        readonly IMWBackendService _backendService; 
        readonly IMWBackendServiceProvider _backendServiceProvider; 
        readonly IMWOACommService _oaCommService; 
        readonly IMWNCUPerformanceService _performanceService; 
        readonly IMWEventService _eventService;

        #endregion Data
    }
}
