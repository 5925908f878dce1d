using System;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Tool data (TO_INI) of the simulated machine.
    /// </summary>
    public interface IMWToolDataService
    {
        /// <summary>
        /// Raised when a new TO_INI has been uploaded.
        /// </summary>
        event EventHandler TO_INIUpdatedEvent;

        /// <summary>
        /// Copies the latest TO_INI into the given folder, creating it if needed.
        /// </summary>
        bool CreateDirectoryAndCopyTO_INIToDestination(string destination);

        /// <summary>
        /// True while the service runs.
        /// </summary>
        bool IsServiceRunning();
    }
}
