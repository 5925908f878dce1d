namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// How the scheduler waits between cycles: real time or as fast as possible.
    /// </summary>
    public interface IMWSchedulingWaitStrategy
    {
        /// <summary>
        /// Waits until the next cycle is due.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Waiting();

        /// <summary>
        /// The simulation speed this strategy stands for.
        /// </summary>
        VMxSchedulingVelocityEnum GetWaitingStrategy();

        /// <summary>
        /// Starts the time measurement again.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Reset();
    }
}
