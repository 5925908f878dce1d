using System.Collections.Generic;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Data that outlives the middleware process (VMxMiddleware.xml): start mode and the
    /// processes that the components started.
    /// </summary>
    public interface IMWPersistentDataService
    {
        /// <summary>
        /// Processes started by the components that are still tracked.
        /// </summary>
        List<IVCActiveProcess> ActiveProcessList { get; }

        /// <summary>
        /// Adds a process to the tracked list and stores it.
        /// </summary>
        bool AddActiveProcess(IVCActiveProcess activeProcess);

        /// <summary>
        /// Removes a process from the tracked list and stores it.
        /// </summary>
        bool RemoveActiveProcess(IVCActiveProcess activeProcess);

        /// <summary>
        /// Empties the tracked list and stores it.
        /// </summary>
        bool ClearActiveProcesses();

        /// <summary>
        /// Stores the start mode: black box or not, the other application and both process ids.
        /// </summary>
        bool SaveStartMode(bool blackbox, string appName, int appPid, int mwPid);
    }
}
