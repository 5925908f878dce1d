using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The scheduler of the joined backend: runs the components cyclically on its own thread.
    /// </summary>
    public interface IMWSchedulingService
    {
        /// <summary>
        /// Whether the scheduler thread is active.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Whether the scheduler is running cycles.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Set while a stop of the scheduler is under way.
        /// </summary>
        bool StopRequested { get; }

        /// <summary>
        /// Set while a pause of the scheduler is under way.
        /// </summary>
        bool PauseRequested { get; }

        /// <summary>
        /// The component that is (or was last) being executed; null if none.
        /// </summary>
        IMWComponent CurrentScheduledComponent { get; }

        /// <summary>
        /// Starts the scheduler thread.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool StartScheduling();

        /// <summary>
        /// Stops the scheduler thread and waits for it to end.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool StopScheduling();

        /// <summary>
        /// Pauses the scheduler.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool PauseScheduling();

        /// <summary>
        /// Resumes a paused scheduler.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool ContinueScheduling();

        /// <summary>
        /// Sets the cycle counter back to zero.
        /// </summary>
        void ResetCycleCounter();

        /// <summary>
        /// The largest period of all scheduling elements.
        /// </summary>
        IVCResult<uint> GetMaximumPeriodNumber();
    }
}
