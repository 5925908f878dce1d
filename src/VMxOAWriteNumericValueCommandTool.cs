using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

// ReSharper disable once CheckNamespace
namespace Siemens.VirtualPlatform.Middleware
{
    // ReSharper disable once UnusedType.Global
    internal class VMxOAWriteNumericValueCommandTool : VMxOAReadNumericValueCommandTool
    {
        public string Value { get; private set; }

        /// <summary>
        /// Reads the value parameter only after the base constructor has run; its result replaces
        /// the base result only when the base result is a success.
        /// </summary>
        public VMxOAWriteNumericValueCommandTool(IMWServiceProvider serviceProvider, command receivedCommand) : base(serviceProvider, receivedCommand)
        {
            var readParameterResult = ReadParameter(receivedCommand);
            // The value's result counts only when the earlier parameters were valid, so a failure
            // of either is kept.
            if(Result.Succeeded)
            { Result = readParameterResult; }
        }
        private IVCResult<string> ReadParameter(command receivedCommand)
        {
            if (_commandTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command tools!");
                return new VCResult<string>("VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
            }
            // The value must be the fourth parameter, at zero-based index 3, named
            // VC_OA_CMD_PARAM_VALUE.
            var valueResult = _commandTools.CheckAndGetStringCommandParameter(receivedCommand, 3, "VC_OA_CMD_PARAM_VALUE");
            if (valueResult.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read parameter catalog name!");
                return new VCResult<string>("VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
            }
            // Value stays null unless the parameter was read.
            Value = valueResult.Value;
            return new VCResult<string>("VC_CMD_RET_SUCCESS", true);
        }
    }
}
