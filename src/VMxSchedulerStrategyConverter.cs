using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Converts a string containing a scheduler strategy as read from the vcp file to the scheduler strategy enumeration
    /// </summary>
    public static class VMxSchedulerStrategyConverter
    {
        /// <summary>
        /// Converts the given string to a scheduler strategy.
        /// </summary>
        /// <param name="data">String to be converted</param>
        /// <returns>Scheduling strategy</returns>
        public static MWSchedulerStrategyEnum FromString(string data)
        {
            MWSchedulerStrategyEnum strategy = MWSchedulerStrategyEnum.None;
            // The comparison is exact and case-sensitive. "Serial", null or any other text gives
            // None, which the factory rejects.
            if ("serial" == data)
            {
                strategy = MWSchedulerStrategyEnum.Serial;
            }

            return strategy;
        }
    }
}
