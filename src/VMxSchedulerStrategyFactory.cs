/*
 * Turns scheduling settings into a scheduler strategy object by reading the requested strategy and
 * the element container from the settings, tracing both, and building a VMxSchedulerSerialStrategy
 * over that container for the Serial value. Any other value, including None, yields null after an
 * error trace, as do null settings, so callers must check the result for null.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Scheduler strategy factory
    /// </summary>
    public static class VMxSchedulerStrategyFactory
    {
        /// <summary>
        /// Creates a scheduling strategy based on the given scheduling settings.
        /// </summary>
        /// <param name="schedulingSettings">Settings</param>
        /// <returns>Scheduler strategy</returns>
        public static IMWSchedulerStrategy CreateSchedulingStrategy(IMWSchedulingSettings schedulingSettings)
        {
            if (null == schedulingSettings)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduler settings!");
                return null;
            }

            MWSchedulerStrategyEnum strategyToBeCreated = schedulingSettings.GetSchedulingStrategy();
            // The container is not checked here and may be null; a serial strategy built on it
            // then fails in DoScheduling with an error trace.
            MWSchedulingElementContainer schedulingElements = schedulingSettings.GetSchedulingElements();
            VMxBTracer.Text(
                SLBTraceLevelProvider.Inf(),
                "Requested scheduling strategy: {0}",
                strategyToBeCreated.ToString());
            // Prints "Null" instead of calling ToString on a missing container.
            VMxBTracer.Text(
                SLBTraceLevelProvider.Inf(),
                "Scheduling components: {0}",
                null != schedulingElements ? schedulingElements.ToString() : "Null");

            IMWSchedulerStrategy strategy = null;
            switch (strategyToBeCreated)
            {
                case MWSchedulerStrategyEnum.Serial:
                    // The strategy keeps the container itself and sorts its elements by priority
                    // on each DoScheduling call.
                    strategy = new VMxSchedulerSerialStrategy(schedulingElements);
                    VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Serial scheduling strategy created");
                    break;
                default:
                    VMxBTracer.Text(
                        SLBTraceLevelProvider.Err(),
                        "Unsupported scheduling strategy {0}",
                        strategyToBeCreated.ToString());
                    break;
            }

            return strategy;
        }
    }
}
