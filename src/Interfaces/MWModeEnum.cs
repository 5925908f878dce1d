namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Start mode of the middleware (MWStartInfo).
    /// </summary>
    public enum MWModeEnum
    {
        Unknown = 0,
        /// <summary>The middleware starts the other application and closes through it.</summary>
        StartApp = 1,
        E_SIMULATION_BORROW_SERVICES = StartApp,
        /// <summary>The middleware runs on its own; no other process is tracked.</summary>
        BlackBox = 2,
        StandAlone = BlackBox,
    }
}
