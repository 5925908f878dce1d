/*
 * Reads a named command parameter at a given position as a string or a bool. Each method first
 * asks VMxOAStaticCommandTools whether the parameter exists at that index under that name. If it
 * does not, the method traces an error and returns an empty VCResult. Otherwise it passes the
 * parameter to VMxOAParamHelper and returns that helper's conversion result unchanged. The class
 * keeps no state.
 */
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    internal class VMxOACommandTools
    {
        public VMxOACommandTools()
        {
        }

        public IVCResult<string> CheckAndGetStringCommandParameter(command receivedCommand, int index, string name)
        {
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(receivedCommand, index, name))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Parameter {0} does not exist!", name);
                return new VCResult<string>();
            }

            VMxOAParamHelper paramHelper = new VMxOAParamHelper(receivedCommand.parameter[index]);

            return paramHelper.GetString();
        }

        public IVCResult<bool> CheckAndGetBoolCommandParameter(command receivedCommand, int index, string name)
        {
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(receivedCommand, index, name))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Parameter {0} does not exist!", name);
                return new VCResult<bool>();
            }

            VMxOAParamHelper paramHelper = new VMxOAParamHelper(receivedCommand.parameter[index]);

            return paramHelper.GetBool();
        }
    }
}
