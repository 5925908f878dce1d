namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Runs the scheduled components in one scheduler cycle (e.g. serially by priority).
    /// </summary>
    public interface IMWSchedulerStrategy
    {
        /// <summary>
        /// The component that is (or was last) being executed.
        /// </summary>
        IMWComponent CurrentScheduledElement { get; }

        /// <summary>
        /// Prepares the strategy before the first cycle.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Setup();

        /// <summary>
        /// Releases the strategy after the last cycle.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool TearDown();

        /// <summary>
        /// Runs one scheduler cycle.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool DoScheduling();
    }
}
