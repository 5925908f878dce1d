namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One procedure read from the backend configuration.
    /// </summary>
    public interface IMWXmlProcedureElement
    {
        /// <summary>
        /// Name of the procedure.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Whether scheduling is paused while the actions run.
        /// </summary>
        bool SuspendScheduling { get; }

        /// <summary>
        /// The actions of the procedure.
        /// </summary>
        IMWXmlActionQueue Actions { get; }
    }
}
