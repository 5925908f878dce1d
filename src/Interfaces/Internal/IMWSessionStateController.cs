namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// State machine of the project session and the simulation.
    /// </summary>
    public interface IMWSessionStateController : IVMxEventListener
    {
        /// <summary>
        /// Current state of the machine.
        /// </summary>
        MWMachineStateEnum MachineState { get; }

        /// <summary>
        /// True if the machine is in the error state.
        /// </summary>
        bool MachineInErrorState { get; }

        /// <summary>
        /// Shuts the application down.
        /// </summary>
        bool ShutdownApplication();
    }
}
