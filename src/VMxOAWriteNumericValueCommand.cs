/*
 * Writes a numeric value into a component entry in a running simulation. After checking the
 * response sink and that scheduling is running, it parses the command with
 * VMxOAWriteNumericValueCommandTool, which collects the catalog name, entry name, data type and
 * value. It then resolves the component name for the catalog name and stores the value, converted
 * to ulong, in the OA station. Only after that does it send a WriteNumericData perform command
 * naming the component, entry and data type. Each failure after the scheduling service is found is
 * answered with a detail code.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

// ReSharper disable once CheckNamespace
namespace Siemens.VirtualPlatform.Middleware
{
    internal class VMxOAWriteNumericValueCommand : IMWOACommand
    {
        private readonly IResponse _sendResponse;
        private readonly IMWServiceProvider _serviceProvider;

        public VMxOAWriteNumericValueCommand(IResponse sendResponse, IMWServiceProvider serviceProvider)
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
            // Null when the provider, the backend provider or the scheduling service is missing;
            // each of these cases is only traced.
            if (SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }
            if (SchedulingService.IsRunning == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Simulation running");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }
            // The tool parses the parameters in its constructor; on failure its Result.Value holds
            // the detail code, which is sent back unchanged.
            var commandTool = new VMxOAWriteNumericValueCommandTool(_serviceProvider, receivedCommand);
            if (commandTool.Result.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Simulation running");
                _sendResponse.SendResponse(receivedCommand, commandTool.Result.Value, false);
                return false;
            }
            // The catalog name from the command is resolved to a component name, which the perform
            // command needs.
            var componentResult = commandTool.GetComponentNameForCatalogName(commandTool.CatalogName);
            if (componentResult.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read component name!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }
            // The value string is converted to a 64-bit unsigned number and must be stored in the
            // station before the perform command is sent.
            if (WriteNumericDataResult(commandTool.CatalogName, VCTypeStringConverter.ToUInt64(commandTool.Value)) == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't write numeric data!");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }
            // The component, entry and data type travel in the perform command, while the value
            // itself was already placed in the station.
            if (commandTool.SendPerformCommand("WriteNumericData", // ReSharper disable once PossibleInvalidOperationException
                    componentResult.Value,
                    commandTool.EntryName,
                    commandTool.DataType) == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send write numeric data request!");
                // The component refused: unknown or read-only entry, unknown type, value not fitting.
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }
            return _sendResponse.SendResponse(receivedCommand, true);
        }
        /// <summary>
        /// Returns true only when the OA communication service, its station and the station's
        /// SetWriteNumericDataValue call all succeed.
        /// </summary>
        private bool WriteNumericDataResult(string catalogName, ulong value)
        {
            if (_serviceProvider?.OACommService == null || _serviceProvider.OACommService.OAStation == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access oa communication service!");
                return false;
            }
            if (_serviceProvider.OACommService.OAStation.SetWriteNumericDataValue(value) == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't write numeric data value!");
                return false;
            }
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "WriteNumericDataValue has been updated.");
            return true;
        }
        /// <summary>
        /// Each access walks the provider chain again and traces the first missing link.
        /// </summary>
        private IMWSchedulingService SchedulingService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider");
                    return null;
                }
                if (_serviceProvider.BackendServiceProvider == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend service provider");
                    return null;
                }
                return _serviceProvider.BackendServiceProvider.SchedulingService;
            }
        }
    }
}
