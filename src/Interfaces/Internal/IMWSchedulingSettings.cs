namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The scheduling settings of the joined backend (from its vmxbackend.xml).
    /// </summary>
    public interface IMWSchedulingSettings
    {
        /// <summary>
        /// The scheduled components with priority and period; null if the settings cannot be read.
        /// </summary>
        MWSchedulingElementContainer GetSchedulingElements();

        /// <summary>
        /// The configured scheduling strategy; Undefined if the settings cannot be read.
        /// </summary>
        MWSchedulerStrategyEnum GetSchedulingStrategy();
    }
}
