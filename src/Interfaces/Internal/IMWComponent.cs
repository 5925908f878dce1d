namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One simulation component of the joined backend: its description and its lifecycle calls.
    /// Each call returns <c>false</c> when the component is not loaded or reports a failure.
    /// </summary>
    public interface IMWComponent
    {
        /// <summary>
        /// Description of the component (name, id, load order, ...).
        /// </summary>
        IMWComponentInfo Info { get; }

        /// <summary>
        /// Load and unload of the component's library; null when the component was never loaded.
        /// </summary>
        IMWComponentAdministration Administration { get; }

        /// <summary>
        /// Starts the component.
        /// </summary>
        bool StartComponent();

        /// <summary>
        /// Stops the component.
        /// </summary>
        bool StopComponent();

        /// <summary>
        /// Boots the component.
        /// </summary>
        bool BootComponent();

        /// <summary>
        /// Shuts the component down.
        /// </summary>
        bool ShutdownComponent();

        /// <summary>
        /// Runs one scheduling cycle of the component.
        /// </summary>
        bool ExecuteComponent();

        /// <summary>
        /// Hands the component its unique controller id.
        /// </summary>
        /// <param name="controllerId">The component's id.</param>
        bool SetupComponent(uint controllerId);

        /// <summary>
        /// Tears the component down.
        /// </summary>
        bool TeardownComponent();

        /// <summary>
        /// Registers the event callback at the component.
        /// </summary>
        /// <param name="componentEventSender">Provides the callback address.</param>
        bool RegisterCallback(IMWComponentEventSender componentEventSender);

        /// <summary>
        /// Passes an XML perform command to the component.
        /// </summary>
        /// <param name="xmlCommand">The command text.</param>
        bool PerformCommand(string xmlCommand);

        /// <summary>
        /// Lets the component load its data from the project file.
        /// </summary>
        /// <param name="compoundFilePath">Path of the project file.</param>
        bool LoadCommand(string compoundFilePath);

        /// <summary>
        /// Lets the component save its data into the project file.
        /// </summary>
        /// <param name="compoundFilePath">Path of the project file.</param>
        bool SaveCommand(string compoundFilePath);
    }
}
