namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Loading and unloading of a simulation component's library (join and disown of a backend).
    /// </summary>
    public interface IMWComponentAdministration
    {
        /// <summary>
        /// Loads the component's library and binds its entry points.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Load();

        /// <summary>
        /// Releases the component's library; may be called more than once.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool Unload();
    }
}
