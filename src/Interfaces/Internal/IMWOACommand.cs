using Siemens.VirtualCommisioning.SVCCOA;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Handler of a group of OA commands (VC_OA_*).
    /// </summary>
    public interface IMWOACommand
    {
        /// <summary>
        /// Handles one received OA command and sends its response.
        /// </summary>
        /// <param name="receivedCommand">The command.</param>
        /// <returns><c>false</c> if the command is unknown or failed</returns>
        bool HandleCommand(command receivedCommand);
    }
}
