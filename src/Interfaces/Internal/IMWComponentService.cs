namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the component service: loads and drives the simulation components.
    /// The name lookups are part of the public contract.
    /// </summary>
    public interface IMWComponentService : IVMxComponentServiceV1
    {
        /// <summary>
        /// Loads the components of the joined backend.
        /// </summary>
        bool Load();

        /// <summary>
        /// Unloads all components.
        /// </summary>
        bool Unload();

        /// <summary>
        /// Starts all components.
        /// </summary>
        bool StartComponents();

        /// <summary>
        /// Stops all components.
        /// </summary>
        bool StopComponents();

        /// <summary>
        /// Gives every component its id and tells the front end about it.
        /// </summary>
        bool AssignAndDistributeComponentIds();

        /// <summary>
        /// Boots all components.
        /// </summary>
        bool BootComponents();

        /// <summary>
        /// Shuts down all components.
        /// </summary>
        bool ShutdownComponents();

        /// <summary>
        /// Lets all components load their data from the given project file.
        /// </summary>
        bool LoadComponents(string strProjectFile);

        /// <summary>
        /// Lets all components save their data into the given project file.
        /// </summary>
        bool SaveComponents(string strProjectFile);

        /// <summary>
        /// Tears down all components.
        /// </summary>
        bool TeardownComponents();

        /// <summary>
        /// Registers the sender through which the components raise their events.
        /// </summary>
        bool RegisterCallback(IMWComponentEventSender componentEventSender);

        /// <summary>
        /// Sends the configured timeouts to the components.
        /// </summary>
        bool ConfigureComponentTimeouts();

        /// <summary>
        /// The loaded components.
        /// </summary>
        IMWComponentContainer GetComponentList();
    }
}
