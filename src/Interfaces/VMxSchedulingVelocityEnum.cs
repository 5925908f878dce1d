namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Simulation speed; the wait strategies name the same values RealTimeSpeed and FullSpeed.
    /// </summary>
    public enum VMxSchedulingVelocityEnum
    {
        Invalid = 0,
        E_SIMULATE_REALTIME = 1,
        RealTimeSpeed = E_SIMULATE_REALTIME,
        E_SIMULATE_AS_FAST_AS_POSSIBLE = 2,
        FullSpeed = E_SIMULATE_AS_FAST_AS_POSSIBLE,
        E_SIMULATE_PAUSED = 3,
        E_SIMULATE_AS_FAST_AS_POSSIBLE_ERROR = 4,
    }
}
