/*
 * Maps incoming events to configured procedures and asks the state operation manager to run them.
 * The constructor loads the event-to-procedure mapping once, from the backend's current config
 * file. Each event then looks up its type in that mapping. When a match is found, it requests an
 * ExecuteProcedure operation with the mapped procedure name. If loading fails, the mapping stays
 * null, and every later event is logged and ignored.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VCProcedureEventTrigger : IVMxEventListener
    {
        readonly IMWProcedureProvider _procedureProvider;
        readonly IVMxStateOperationManagerV1 _stateOperationManager;
        readonly IVMxBackendServiceV1 _backendService;

        /// <summary>
        /// Stays null when the backend service is missing or when reading or validation fails;
        /// HasProcedureForEvent checks for that.
        /// </summary>
        VCXmlEventProcedureContainer _vcEventProcedureDictionary;

        public VCProcedureEventTrigger(IMWProcedureProvider procedureProvider, IVMxStateOperationManagerV1 stateOperationManager, IVMxBackendServiceV1 backendService)
        {
            _stateOperationManager = stateOperationManager;
            _procedureProvider = procedureProvider;
            _backendService = backendService;

            // Runs during construction, so the mapping reflects the backend config at that moment;
            // its bool result is discarded, and a failure only leaves the dictionary null.
            ReadProcedureEventDictionary();
        }

        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (null == _stateOperationManager)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access state operation manager!");
                return;
            }
            if (args == null || args.Event == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access args!");
                return;
            }

            // An event type with no mapping yields a failed result and returns silently, with no
            // error trace.
            var eventProcedureResult = HasProcedureForEvent(args.Event.EventType);
            if (eventProcedureResult.Succeeded == false)
                return;

            // Only the mapped procedure name is passed on; a refused request is logged and not
            // retried.
            if ( _stateOperationManager.RequestOperation(VMxStateOperationEnum.ExecuteProcedure, eventProcedureResult.Value.Procedure) == false)
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "request operation failed for EventProcedure {0}!", eventProcedureResult.Value.ToString());
        }

        
        bool ReadProcedureEventDictionary()
        {
            if (null == _backendService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            var backendConfigResult = _backendService.GetCurrentBackendConfigFile();
            if (backendConfigResult.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get config file of backend!");
                return false;
            }

            var backendConfigFile = backendConfigResult.Value;

            var procedureReader = new VCXmlEventProcedureReader(_procedureProvider);
            var readResult = procedureReader.ReadAndValidateEventProcedureMapping(backendConfigFile);
            if (false == readResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ReadAndValidateEventProcedureMapping failed!");
                return false;
            }
            _vcEventProcedureDictionary = readResult.Value;

            return true;
        }

        /// <summary>
        /// Returns a failed result both when the mapping was never loaded and when the event type
        /// has no entry; only the first case is traced.
        /// </summary>
        VCResult<VCXmlEventProcedureElement> HasProcedureForEvent(VMxEventTypeEnum eventEnum)
        {
            if (null == _vcEventProcedureDictionary)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access procedure dictionary!");
                return new VCResult<VCXmlEventProcedureElement>();
            }

            if (false == _vcEventProcedureDictionary.ContainsKey(eventEnum))
                return new VCResult<VCXmlEventProcedureElement>();

            return new VCResult<VCXmlEventProcedureElement>(_vcEventProcedureDictionary[eventEnum], true);
        }
    }
}
