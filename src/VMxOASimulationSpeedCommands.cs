/*
 * Answers two remote commands, one that sets the simulation speed and one that reads it.
 * HandleCommand picks a handler by command name. Each handler checks, in order, the response sink,
 * the command, the services it needs, that a project file is open and that the scheduling service
 * is active. At the first failed check where a reply is possible, it answers with a detail code.
 * The set path hands the parsed parameter value to a Start state operation, while the get path
 * returns the NCU performance average percentage as one uint32 parameter; failures found before a
 * reply is possible only trace and return false.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using System.Collections.Generic;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

// ReSharper disable once CheckNamespace
namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Created with a response sink and a service provider; neither is checked here, so a null one
    /// surfaces later as a false return from the handlers.
    /// </summary>
    public class VMxOASimulationSpeedCommands : IMWOACommand
    {
        private readonly IResponse _sendResponse;
        private readonly IMWServiceProvider _serviceProvider;
        /// <summary>
        /// Built in the constructor rather than passed in, so every instance parses set-speed
        /// parameters with VMxOASimSpeedCommandParamParser.
        /// </summary>
        private readonly IMWOASimSpeedCommandParamParser _commandParamParser;
        public VMxOASimulationSpeedCommands(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
            _commandParamParser = new VMxOASimSpeedCommandParamParser();
        }
        public bool HandleCommand(command receivedCommand)
        {
            // A null command cannot be answered, so it is only traced.
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }
            // Names are matched exactly and case-sensitively; an unknown name is traced but gets
            // no reply, and the method returns false.
            switch (receivedCommand.name)
            {
                case "VC_OA_SET_SIM_SPEED":
                    return HandleSetSimSpeedCommand(receivedCommand);
                case "VC_OA_GETSIMULATIONSPEED":
                    // no Params
                    return HandleGetSimSpeedCommand(receivedCommand);
                default:
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid command: " + receivedCommand.name);
                    return false;
            }
        }
        /// <summary>
        /// Returns false on any failure; on success it returns whether the success reply itself
        /// could be sent.
        /// </summary>
        private bool HandleSetSimSpeedCommand(command receivedCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }
            // The null-conditional makes a null provider fail the first test; the later operands
            // rely on the earlier ones being non-null, so their order matters.
            if (_serviceProvider?.ProjectService == null || _serviceProvider.StateOperationManager == null || _serviceProvider.BackendServiceProvider == null || _serviceProvider.BackendServiceProvider.SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }
            // The project is checked before the scheduling state, so with no project open the
            // reply is NO_PROJECT_OPEN even if the simulation is also inactive.
            if (!_serviceProvider.ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no project open");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }
            if (!_serviceProvider.BackendServiceProvider.SchedulingService.IsActive)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "machine not running");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }
            // The raw parameter list goes to the parser; its Value is used only when Succeeded is
            // true.
            var commandData = _commandParamParser.ParseParameters(receivedCommand.parameter);
            if (commandData.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_SPEED_INVALID", false);
                return false;
            }
            // The parsed value is passed as the argument of a Start operation request; a failed
            // request is answered as INTERNAL_ERROR, not as an invalid speed.
            if (_serviceProvider.StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VC_StateOperation_Start, commandData.Value).Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }
            return _sendResponse.SendResponse(receivedCommand, true);
        }
        private bool HandleGetSimSpeedCommand(command receivedCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }
            // These checks match the set path, except that SessionStateController is required in
            // place of StateOperationManager.
            if (_serviceProvider?.ProjectService == null || _serviceProvider.SessionStateController == null || _serviceProvider.BackendServiceProvider == null || _serviceProvider.BackendServiceProvider.SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access services!");
                return false;
            }
            if (!_serviceProvider.ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No project open");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }
            if (!_serviceProvider.BackendServiceProvider.SchedulingService.IsActive)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Simulation is not running!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }
            // Reading fails only when the NCU performance service is missing; it is then answered
            // with SIM_NOT_AVAILABLE.
            var commandData = ReadSimulationSpeed();
            if (commandData.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not read simulationspeed!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_AVAILABLE", false);
                return false;
            }
            var responseData = CreateParameterListFromResult(commandData.Value);
            // The reply carries the one-element list built from the read value; a failed send
            // returns false with no further reply.
            if (_sendResponse.SendResponseWithReturnValues(receivedCommand, responseData, true) == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send response failed!");
                return false;
            }
            return true;
        }
        /// <summary>
        /// A missing service returns a default-constructed result, not the success-flagged one
        /// built below.
        /// </summary>
        private IVCResult<uint> ReadSimulationSpeed()
        {
            var result = new VCResult<uint>();
            if (_serviceProvider?.NCUPerformanceService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ncu performance service!");
                return result;
            }
            // The service's average percentage is taken as is, with no scaling; for example, 100
            // goes out as 100.
            return new VCResult<uint>(_serviceProvider.NCUPerformanceService.PerformanceAveragePercentage, true);
        }
        private List<parameter> CreateParameterListFromResult(uint simulationSpeed)
        {
            return new List<parameter>()
            {
                new parameter()
                {
                    // The returned parameter reuses the command name as its name, and the value is
                    // the decimal string of the number, so 85 becomes "85".
                    name = "VC_OA_GETSIMULATIONSPEED",
                    type = "uint32",
                    Value = simulationSpeed.ToString()
                },
            };
        }
    }
}
