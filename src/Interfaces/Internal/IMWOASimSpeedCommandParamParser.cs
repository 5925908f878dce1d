using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Reads the speed parameter of VC_OA_SET_SIM_SPEED.
    /// </summary>
    public interface IMWOASimSpeedCommandParamParser
    {
        /// <summary>
        /// Turns the command parameters into the simulation speed; fails for a missing or unknown
        /// speed.
        /// </summary>
        /// <param name="parameters">The parameters of the command.</param>
        IVCResult<VMxSchedulingVelocityEnum> ParseParameters(parameter[] parameters);
    }
}
