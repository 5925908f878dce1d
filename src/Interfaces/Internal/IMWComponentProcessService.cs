namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Tracks the processes that the components start, so that they can be cleaned up.
    /// </summary>
    public interface IMWComponentProcessService
    {
        /// <summary>
        /// Ends every tracked process that is still running and clears the list.
        /// </summary>
        bool Clean();

        /// <summary>
        /// Saves the start mode (other app and middleware process) to the persistent data.
        /// </summary>
        bool SaveStartMode();
    }
}
