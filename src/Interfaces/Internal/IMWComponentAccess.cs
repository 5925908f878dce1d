using System;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The lifecycle calls of one simulation component (native library or managed part). Each
    /// returns <c>true</c> when the component reports success.
    /// </summary>
    public interface IMWComponentAccess : IMWComponentAdministration
    {
        /// <summary>
        /// Starts the component.
        /// </summary>
        bool FctStart();

        /// <summary>
        /// Stops the component.
        /// </summary>
        bool FctStop();

        /// <summary>
        /// Boots the component.
        /// </summary>
        bool FctBoot();

        /// <summary>
        /// Shuts the component down.
        /// </summary>
        bool FctShutdown();

        /// <summary>
        /// Runs one scheduling cycle of the component.
        /// </summary>
        bool FctExecute();

        /// <summary>
        /// Hands the component its unique controller id.
        /// </summary>
        /// <param name="controllerId">Id the component sends its events with.</param>
        bool FctSetup(UInt32 controllerId);

        /// <summary>
        /// Tears the component down.
        /// </summary>
        bool FctTeardown();

        /// <summary>
        /// Registers the callback through which the component sends events.
        /// </summary>
        /// <param name="componentEventSender">Provides the callback address; must not be null.</param>
        bool FctRegisterCallback(IMWComponentEventSender componentEventSender);

        /// <summary>
        /// Passes an XML perform command to the component.
        /// </summary>
        /// <param name="xmlCommand">The command text.</param>
        bool FctPerformCommand(string xmlCommand);

        /// <summary>
        /// Lets the component load its data from the project (compound) file.
        /// </summary>
        /// <param name="compoundFilePath">Path of the project file.</param>
        bool FctLoadCommand(string compoundFilePath);

        /// <summary>
        /// Lets the component save its data into the project (compound) file.
        /// </summary>
        /// <param name="compoundFilePath">Path of the project file.</param>
        bool FctSaveCommand(string compoundFilePath);
    }
}
