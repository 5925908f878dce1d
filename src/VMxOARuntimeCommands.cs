/*
 * Runs the three remote runtime commands, which are boot, shutdown and reset. HandleCommand picks
 * a handler by the command name. Each handler checks a fixed chain of preconditions against
 * services fetched through the service provider. It then asks the state operation manager for a
 * state change and blocks until that finishes. Last, it reports success or a detail code through
 * IResponse. The service properties hold nothing and re-resolve on every read. A handler that
 * lacks the responder or any service fails quietly: it logs the problem, returns false and sends
 * no response.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

#pragma warning disable IDE1006 // Naming Styles

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Both dependencies are stored as given, and the handlers and properties test them for null on
    /// every use, not once at construction.
    /// </summary>
    internal class VMxOARuntimeCommands : IMWOACommand
    {
        public VMxOARuntimeCommands(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The name must match one of the three strings exactly, with case counted. For example,
        /// "VC_OA_RESET" goes to HandleResetCommand and "vc_oa_reset" falls to the default branch.
        /// The return value is the handler's result, and false for a null or unknown command.
        /// </summary>
        public bool HandleCommand(command receivedCommand)
        {
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Empty Command!");
                return false;
            }

            bool result = false;
            switch (receivedCommand.name)
            {
                case "VC_OA_BOOT":
                    result = HandleBootCommand(receivedCommand);
                    break;

                case "VC_OA_SHUTDOWN":
                    result = HandleShutdownCommand(receivedCommand);
                    break;

                case "VC_OA_RESET":
                    result = HandleResetCommand(receivedCommand);
                    break;

                // An unknown command is only logged. No response goes back to the sender.
                default:
                    VMxBTracer.Text(
                        SLBTraceLevelProvider.Err(),
                        "Invalid command: " + receivedCommand.name);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Boot goes from Open to running. The checks run in this order: responder, services,
        /// project file, simulation not yet active, machine state Open. The first failing check
        /// decides the outcome. Checks after the services check also send a failure response with a
        /// detail code.
        /// </summary>
        private bool HandleBootCommand(command bootCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't send any response!");
                return false;
            }

            // Each property read here may log its own "Can't access service provider" error before
            // this combined error is logged.
            if (ProjectService == null || StateOperationManager == null || SessionStateController == null
                || SchedulingService == null || EventService == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't access services!");
                return false;
            }

            if (!ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "no project open");
                _sendResponse.SendResponse(bootCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            // Booting while the scheduler already runs is rejected, so a repeated boot command
            // cannot start a second TurnOn.
            if (SchedulingService.IsActive)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "simulation running");
                _sendResponse.SendResponse(bootCommand, "VC_CMD_RETDETAILS_SIM_RUNNING", false);
                return false;
            }

            if (SessionStateController.MachineState != MWMachineStateEnum.Open)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "not in open state!");
                _sendResponse.SendResponse(bootCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            // A null service provider or hosting service gives null, which counts the same as a
            // failed hook. This only logs a warning and boot goes on.
            bool? result = _serviceProvider?.ViewletHostingService?.SetKeybordHook();
            if (!(result ?? false))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "can't set keyboard hook!");
            }
            // This call blocks the command thread until the TurnOn operation reports a result.
            var commandResult = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.TurnOn);
            if (!commandResult.Succeeded)
            {
                VMxBTracer.Text(
                    SLBTraceLevelProvider.Err(),
                    "SendEvent MainApplicationClosed on OAComand = " + bootCommand.name + " failed");
                // This failure response carries no detail code, unlike the precondition failures.
                _sendResponse.SendResponse(bootCommand, false);
                return false;
            }

            // A successful operation is not enough, because the scheduler must also be active once
            // TurnOn returns. If it is not, the sender gets SIM_NOT_RUNNING, not a plain failure.
            if (!SchedulingService.IsActive)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "simulation did not start after event TurnOn was processed");
                _sendResponse.SendResponse(bootCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            // The method returns what SendResponse returns, so a boot that worked can still yield
            // false if the response could not be sent.
            return _sendResponse.SendResponse(bootCommand, true);
        }

        /// <summary>
        /// Shutdown mirrors boot with the opposite preconditions. The scheduler must be active and
        /// the machine state must be Run before NcuStop is requested. Unlike boot, nothing is
        /// checked after the operation.
        /// </summary>
        private bool HandleShutdownCommand(command shutdownCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't send any response!");
                return false;
            }

            if (ProjectService == null || StateOperationManager == null || SessionStateController == null
                || SchedulingService == null || EventService == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't access services!");
                return false;
            }

            if (!ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "No project open!");
                _sendResponse.SendResponse(shutdownCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            if (!SchedulingService.IsActive)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Simulation is not active!");
                _sendResponse.SendResponse(shutdownCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            if (SessionStateController.MachineState != MWMachineStateEnum.Run)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "not in run state!");
                _sendResponse.SendResponse(shutdownCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            // This blocks until NcuStop completes. Only the Succeeded flag decides the response.
            var commandResult = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.NcuStop);
            if (!commandResult.Succeeded)
            {
                VMxBTracer.Text(
                    SLBTraceLevelProvider.Err(),
                    "SendEvent MainApplicationClosed on OAComand = " + shutdownCommand.name + " failed");
                _sendResponse.SendResponse(shutdownCommand, false);
                return false;
            }

            return _sendResponse.SendResponse(shutdownCommand, true);
        }

        /// <summary>
        /// Reset has the same preconditions as shutdown. It then requests NcuStart with the
        /// "NCUReboot" argument. Afterwards it checks again that the scheduler is active and the
        /// state is Run. A failure in either check sends SIM_NOT_RUNNING.
        /// </summary>
        private bool HandleResetCommand(command resetCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't send any response!");
                return false;
            }

            if (ProjectService == null || StateOperationManager == null || SessionStateController == null
                || SchedulingService == null || EventService == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't access services!");
                return false;
            }

            if (!ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "no project open");
                _sendResponse.SendResponse(resetCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            if (!SchedulingService.IsActive)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "scheduler not active");
                _sendResponse.SendResponse(resetCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            if (SessionStateController.MachineState != MWMachineStateEnum.Run)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "not in run state!");
                _sendResponse.SendResponse(resetCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            // The second argument goes to the state operation unchanged. This is the only handler
            // that passes one.
            var commandResult = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.NcuStart, "NCUReboot");
            if (!commandResult.Succeeded)
            {
                VMxBTracer.Text(
                    SLBTraceLevelProvider.Err(),
                    "SendEvent Reset on OAComand = " + resetCommand.name + " failed");
                _sendResponse.SendResponse(resetCommand, false);
                return false;
            }

            // The scheduler and the machine state are read again, because the operation may have
            // left the simulation stopped even though it reported success.
            if (!SchedulingService.IsActive)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "scheduler not active");
                _sendResponse.SendResponse(resetCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            if (SessionStateController.MachineState != MWMachineStateEnum.Run)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "simulation did not start after event ResetNcu was processed");
                _sendResponse.SendResponse(resetCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            return _sendResponse.SendResponse(resetCommand, true);
        }

        /// <summary>
        /// The scheduling service is reached in two steps, through BackendServiceProvider. A null
        /// at either step is logged and gives null. Because the handlers read this property several
        /// times, each read repeats the lookup.
        /// </summary>
        private IMWSchedulingService SchedulingService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Can't access service provider");
                    return null;
                }
                if (_serviceProvider.BackendServiceProvider == null)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Can't access backend service provider");
                    return null;
                }
                return _serviceProvider.BackendServiceProvider.SchedulingService;
            }
        }

        /// <summary>
        /// This is a single-step lookup on the service provider. It logs only when the provider
        /// itself is null, and a null service is returned without logging.
        /// </summary>
        private IMWEventService EventService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Can't access service provider");
                    return null;
                }
                return _serviceProvider.EventService;
            }
        }

        /// <summary>
        /// This resolves the project service on every access. The handlers use it to reject
        /// commands when no project file is loaded.
        /// </summary>
        private IMWProjectService ProjectService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Can't access service provider");
                    return null;
                }
                return _serviceProvider.ProjectService;
            }
        }

        /// <summary>
        /// This returns the controller whose MachineState the handlers compare against Open or Run.
        /// </summary>
        private IMWSessionStateController SessionStateController
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Can't access service provider");
                    return null;
                }
                return _serviceProvider.SessionStateController;
            }
        }

        /// <summary>
        /// This returns the manager whose RequestAndWaitForOperation runs TurnOn, NcuStop and
        /// NcuStart.
        /// </summary>
        private IVMxStateOperationManagerV1 StateOperationManager
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Can't access service provider");
                    return null;
                }
                return _serviceProvider.StateOperationManager;
            }
        }

        /// <summary>
        /// This may be null. Every handler checks it first, because without it no failure can be
        /// reported to the sender.
        /// </summary>
        private readonly IResponse _sendResponse;
        private readonly IMWServiceProvider _serviceProvider;
    }
}
