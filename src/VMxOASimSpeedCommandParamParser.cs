/*
 * Turns the parameters of the simulation-speed command into a scheduler velocity. It accepts
 * exactly one non-null parameter with the expected name, reads its value as a uint32 through
 * VMxOAParamHelper, and maps the two supported constants to real-time or as-fast-as-possible
 * scheduling.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Parses the parameters of VC_OA_SET_SIM_SPEED: one uint32 parameter
    /// VC_OA_CMD_PARAM_SIM_SPEED, where 100 means real time and 0xFFFFFFFF as fast as possible.
    /// Any other speed is refused.
    /// </summary>
    public class VMxOASimSpeedCommandParamParser : IMWOASimSpeedCommandParamParser
    {
        /// <summary>
        /// Returns the scheduler velocity that the parameters ask for.
        /// </summary>
        /// <param name="parameters">Parameters of the received command.</param>
        public IVCResult<VMxSchedulingVelocityEnum> ParseParameters(parameter[] parameters)
        {
            // A null array, an extra parameter and a null entry are all refused here, so the name
            // check below can safely read element 0.
            if (parameters == null || parameters.Length != 1 || parameters[0] == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Expected exactly one parameter!");
                return new VCResult<VMxSchedulingVelocityEnum>();
            }

            if (parameters[0].name != VMxOACommandDefinitions.ParamSimSpeedName)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Unexpected parameter {0}!", parameters[0].name);
                return new VCResult<VMxSchedulingVelocityEnum>();
            }

            // A failure here covers a parameter whose value can't be read as a uint32.
            IVCResult<uint> speedResult = new VMxOAParamHelper(parameters[0]).GetUInt32();
            if (!speedResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't read simulation speed!");
                return new VCResult<VMxSchedulingVelocityEnum>();
            }

            switch (speedResult.Value)
            {
                case VMxOACommandDefinitions.ParamValueRealSimSpeed:
                    return new VCResult<VMxSchedulingVelocityEnum>(VMxSchedulingVelocityEnum.E_SIMULATE_REALTIME, true);
                case VMxOACommandDefinitions.ParamValueMaxSimSpeed:
                    return new VCResult<VMxSchedulingVelocityEnum>(VMxSchedulingVelocityEnum.E_SIMULATE_AS_FAST_AS_POSSIBLE, true);
                // A value such as 50 or 200 ends here with a failed result and a trace naming the
                // value.
                default:
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Unsupported simulation speed {0}!", speedResult.Value);
                    return new VCResult<VMxSchedulingVelocityEnum>();
            }
        }
    }
}
