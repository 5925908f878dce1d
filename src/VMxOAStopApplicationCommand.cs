/*
 * Answers a stop-application request by walking the session down to the initial screen and then
 * shutting the application down. A loop re-reads the machine state on each pass. A running
 * simulation gets a Stop request and a ready simulation an Off request, both through the state
 * operation manager, and the loop then looks again. Transitional, crashed, shut-down, not-running
 * and unknown states are answered with failure. When the initial screen is reached, or only the
 * application runs, success is sent first and the return value is that of ShutdownApplication, not
 * of the send.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;

// ReSharper disable once CheckNamespace
namespace Siemens.VirtualPlatform.Middleware
{
    // ReSharper disable once UnusedType.Global
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class VMxOAStopApplicationCommand : IMWOACommand
    {
        private readonly IResponse _sendResponse;
        private readonly IMWServiceProvider _serviceProvider;

        public VMxOAStopApplicationCommand(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
        }
        public bool HandleCommand(command receivedCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }
            // These three services are needed before the state walk can start; without them
            // nothing is answered.
            if (_serviceProvider == null || _serviceProvider.StateOperationManager == null || _serviceProvider.SessionStateController == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No service provider!");
                return false;
            }

            // The loop ends only by reaching INTIAL_SCREEN or by a return. For example,
            // SIMULATION_RUNNING is stopped to SIMULATION_READY, then turned off to INTIAL_SCREEN,
            // and the loop exits.
            while (_serviceProvider.SessionStateController.MachineState != MWMachineStateEnum.INTIAL_SCREEN)
            {
                switch (_serviceProvider.SessionStateController.MachineState)
                {
                    // States in transition or in failure are refused at once, without waiting or
                    // changing anything.
                    case MWMachineStateEnum.STARTING_APPLICATION:
                    case MWMachineStateEnum.STOPPING_APPLICATION:
                    case MWMachineStateEnum.STARTING_SIMULATION:
                    case MWMachineStateEnum.STOPPING_SIMULATION:
                    case MWMachineStateEnum.CRASHED:
                    case MWMachineStateEnum.SHUTDOWNED:
                        return _sendResponse.SendResponse(receivedCommand, false);
                    case MWMachineStateEnum.SIMULATION_RUNNING:
                        // After a successful Stop the loop reads the state again, so a simulation
                        // that is still running gets another Stop request.
                        if (_serviceProvider.StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VC_StateOperation_Stop).Succeeded == false)
                        {
                            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "close session failed!");
                            return _sendResponse.SendResponse(receivedCommand, false);
                        }
                        break;
                    case MWMachineStateEnum.SIMULATION_READY:
                        if (_serviceProvider.StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VC_StateOperation_Off).Succeeded == false)
                        {
                            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "turn off failed!");
                            return _sendResponse.SendResponse(receivedCommand, false);
                        }
                        break;
                    // Only the application runs: success is answered before the shutdown, as below,
                    // and the return value is that of the shutdown.
                    case MWMachineStateEnum.APPLICATION_RUNNING:
                        _sendResponse.SendResponse(receivedCommand, true);
                        return _serviceProvider.SessionStateController.ShutdownApplication();
                    // The switch reads the state again after the loop condition, so the state may
                    // have reached the initial screen in between; break lets the loop condition
                    // end the walk.
                    case MWMachineStateEnum.INTIAL_SCREEN:
                        break;
                    case MWMachineStateEnum.NOT_RUNNING:
                    default:
                        return _sendResponse.SendResponse(receivedCommand, false);
                }
            }
            // Success is answered before the shutdown runs, so a failed shutdown is seen only in
            // the return value.
            _sendResponse.SendResponse(receivedCommand, true);
            return _serviceProvider.SessionStateController.ShutdownApplication();
        }
    }
}
