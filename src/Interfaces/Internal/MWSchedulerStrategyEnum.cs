namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Scheduling strategy named in vmxbackend.xml.
    /// </summary>
    public enum MWSchedulerStrategyEnum
    {
        /// <summary>The settings could not be read.</summary>
        Undefined = -1,
        /// <summary>The settings name no supported strategy.</summary>
        None = 0,
        Serial = 1,
    }
}
