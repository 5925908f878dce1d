namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// State of the session state machine. It is published to OA clients as the UnsignedInt8
    /// entry SVCC.SessionState, so every value fits a byte. The other names that callers use for
    /// the same states are aliases.
    /// </summary>
    public enum MWMachineStateEnum : byte
    {
        /// <summary>No project open.</summary>
        E_SESSION_CLOSED = 0,
        MWMachineStateStop = E_SESSION_CLOSED,
        INTIAL_SCREEN = E_SESSION_CLOSED,
        /// <summary>A project is being opened.</summary>
        E_SESSION_LOADING = 1,
        STARTING_APPLICATION = E_SESSION_LOADING,
        /// <summary>A project is open and the simulation is off.</summary>
        E_SESSION_OPENED = 2,
        MWMachineStateRun = E_SESSION_OPENED,
        Open = E_SESSION_OPENED,
        SIMULATION_READY = E_SESSION_OPENED,
        /// <summary>The simulation is booting.</summary>
        E_LOADING_RUNNING = 3,
        STARTING_SIMULATION = E_LOADING_RUNNING,
        E_SIMULATION_RUNNING = 4,
        Run = E_SIMULATION_RUNNING,
        Running = E_SIMULATION_RUNNING,
        SIMULATION_RUNNING = E_SIMULATION_RUNNING,
        /// <summary>The simulation is shutting down.</summary>
        E_SHUTDOWN_RUNNING = 5,
        STOPPING_SIMULATION = E_SHUTDOWN_RUNNING,
        E_RESET_RUNNING = 6,
        E_SAVE_RUNNING = 7,
        /// <summary>The project is being closed.</summary>
        E_CLOSE_SESSION_RUNNING = 8,
        STOPPING_APPLICATION = E_CLOSE_SESSION_RUNNING,
        E_ERROR_OCCURRED = 9,
        CRASHED = E_ERROR_OCCURRED,
        NOT_RUNNING = 10,
        APPLICATION_RUNNING = 11,
        SHUTDOWNED = 12,
    }
}
