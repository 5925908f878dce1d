/*
 * Handles a command that reads a numeric value from the running simulation. It first checks for a
 * responder and a scheduling service and that the simulation is running. It then lets the tool
 * parse the entry name, catalog name and data type, and maps the catalog name to a component name.
 * A fixed "ReadNumericData" perform command goes to that component, and only then is the value
 * read from the data dictionary under the catalog name and the key "ReadNumericDataResult". The
 * value goes back as one int64 return parameter, and every failing step traces an error and
 * returns false.
 */
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.Collections.Generic;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Implements reading of a numeric value
    /// </summary>
    internal class VMxOAReadNumericValueCommand : IMWOACommand
    {
        /// <summary>
        /// Sends every reply. It is checked first, because without it no failure can be reported to
        /// the caller.
        /// </summary>
        private readonly IResponse _sendResponse;
        /// <summary>
        /// Supplies the scheduling, data dictionary, catalog and component services. It may be
        /// null, which each use checks.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        public VMxOAReadNumericValueCommand(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns false on every failure, after a failure response when one can be sent.
        /// </summary>
        public bool HandleCommand(command receivedCommand)
        {
            // With no responder, the caller gets only the false return value and a trace.
            if (_sendResponse == null)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            // The property yields null when the provider or its backend provider is missing; no
            // response is sent in that case even though a responder exists.
            if (SchedulingService == null)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // if no simulation is running, return an error
            if (!SchedulingService.IsRunning)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Simulation running");
                // Reading is refused while the simulation is stopped, and the reply carries the
                // not-running detail code.
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            // The tool parses its parameters in its constructor, so Result is ready right after
            // construction. On failure its Value holds the detail code to send back.
            var commandTool = new VMxOAReadNumericValueCommandTool(_serviceProvider, receivedCommand);
            if (!commandTool.Result.Succeeded)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Simulation running");
                // Forwards the tool's detail code, for example the parameter-invalid code when the
                // type parameter at position 2 cannot be read.
                _sendResponse.SendResponse(receivedCommand, commandTool.Result.Value, false);
                return false;
            }

            // The command addresses a catalog entry, but the perform command must go to the
            // component that owns it, so the name is translated first.
            IVCResult<string> componentNameResult = commandTool.GetComponentNameForCatalogName(commandTool.CatalogName);

            if (!componentNameResult.Succeeded)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read component name!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // The entry name and data type from the command are passed through unchanged; only the
            // command name is fixed.
            if (!commandTool.SendPerformCommand("ReadNumericData", componentNameResult.Value, commandTool.EntryName, commandTool.DataType))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send read numeric data request!");
                // The component refused: unknown entry, type or a value that does not fit it.
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // The component's answer is fetched from the data dictionary afterwards, so this read
            // depends on the perform command having succeeded first.
            var readNumericDataResult = ReadNumericDataResult(commandTool.CatalogName);
            if (!readNumericDataResult.Succeeded)
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read numeric data request from dictionary!");
                // Reported as an internal error, because all parameters were accepted by this
                // point.
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            List<parameter> parameterList = CreateParameterListFromResult(readNumericDataResult.Value);
            // The responder's boolean becomes the command's result, so a failed send also yields
            // false.
            return _sendResponse.SendResponseWithReturnValues(receivedCommand, parameterList, true);
        }

        private List<parameter> CreateParameterListFromResult(ulong readNumericDataResult)
        {
            var parameterList = new List<parameter>();
            // The unsigned value is written as decimal text under the type "int64"; for example,
            // 42 becomes "42".
            parameterList.Add(new parameter() { name = "VC_CMD_PARAM_RETURN_VALUE", type = "int64", Value = readNumericDataResult.ToString() });
            return parameterList;
        }

        /// <summary>
        /// When the provider or the dictionary service is missing, this returns a freshly created
        /// result without a looked-up value instead of calling GetValue.
        /// </summary>
        private IVCResult<ulong> ReadNumericDataResult(string catalogName)
        {
            VCResult<ulong> result = new VCResult<ulong>();

            if ((_serviceProvider == null) || (_serviceProvider.DataDictionaryAccessService == null))
            {
                // use trace to not introduce OA-dependency
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return result;
            }

            return _serviceProvider.DataDictionaryAccessService.GetValue<ulong>(catalogName, "ReadNumericDataResult");
        }

        /// <summary>
        /// Resolved through the provider chain on every access rather than cached, so a missing
        /// link is traced each time it is read.
        /// </summary>
        private IMWSchedulingService SchedulingService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    // use trace to not introduce OA-dependency
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider");
                    return null;
                }
                if (_serviceProvider.BackendServiceProvider == null)
                {
                    // use trace to not introduce OA-dependency
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend service provider");
                    return null;
                }
                return _serviceProvider.BackendServiceProvider.SchedulingService;
            }
        }
    }
}
