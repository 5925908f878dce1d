namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Transitions of the session state machine; sent as LParam of SEND_STATECHANGE_EVENT.
    /// </summary>
    public enum VMxStateChangeEnum
    {
        E_OPEN_SESSION = 0,
        E_SESSION_OPENED = 1,
        E_SESSION_OPEN_FAILED_CLEAN = 2,
        E_SAVE_SESSION = 3,
        E_SESSION_SAVE_FAILED = 4,
        E_CLOSE_SESSION = 5,
        E_CLOSED_SESSION = 6,
        E_SESSION_CLOSE_FAILED = 7,
        E_BOOT_START = 8,
        E_SCHEDULING_START = 9,
        E_SCHEDULING_STOP = 10,
        /// <summary>The simulation has been shut down; the project stays open.</summary>
        E_BOOTED = 11,
        E_RESET = 12,
        E_RESETED = 13,
        E_ERROR = 14,
    }
}
