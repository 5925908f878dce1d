using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Helpers that a procedure needs around its steps (scheduling, OA blocking, components).
    /// </summary>
    public interface IMWProcedureTools
    {
        /// <summary>
        /// Loaded component of the given name; null if unknown.
        /// </summary>
        IMWComponent GetVMxComponent(string vmxComponentName);

        /// <summary>
        /// Pauses the scheduling; the value tells whether it was running before.
        /// </summary>
        IVCResult<bool> PauseSchedulingIfRunning();

        /// <summary>
        /// Continues the scheduling.
        /// </summary>
        bool ContinueScheduling();

        /// <summary>
        /// Resets the cycle counter of the scheduling.
        /// </summary>
        bool ResetSchedulingCounter();

        /// <summary>
        /// Lets a blocked OA client go on; the value tells whether OA events were registered.
        /// </summary>
        IVCResult<bool> UnblockOAIfBlocked();

        /// <summary>
        /// Restores the OA blocking state that UnblockOAIfBlocked left.
        /// </summary>
        bool RestoreOALeaveBlockingState();
    }
}
