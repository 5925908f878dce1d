namespace Siemens.VirtualPlatform.Middleware
{
    using Interfaces;
    using Interfaces.Internal;

    /// <summary>
    /// Class defining a wait strategy which allows full speed
    /// </summary>
    public class VMxSchedulingFullSpeedStrategy : IMWSchedulingWaitStrategy
    {
        /// <summary>
        /// Waits this instance.
        /// </summary>
        /// <returns>Successful</returns>
        public bool Waiting() => true;

        /// <summary>
        /// Gets the waiting strategy.
        /// </summary>
        /// <returns>the waiting strategy</returns>
        public VMxSchedulingVelocityEnum GetWaitingStrategy() => VMxSchedulingVelocityEnum.FullSpeed;

        /// <summary>
        /// Resets the time measurement.
        /// </summary>
        /// <returns>true, if the call was successfull, otherwise false.</returns>
        public bool Reset() => true;
    }
}
