namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Hosts the HMI viewlets of the components in a window of their own.
    /// </summary>
    public interface IMWViewletHostingService
    {
        /// <summary>
        /// Installs the keyboard hook of the viewlet window.
        /// </summary>
        bool SetKeybordHook();

        /// <summary>
        /// Loads the viewlets of the components.
        /// </summary>
        bool LoadViewlets();

        /// <summary>
        /// Unloads the viewlets of the components.
        /// </summary>
        bool UnloadViewlets();

        /// <summary>
        /// Embeds the viewlet window into the front end's window.
        /// </summary>
        bool EmbedViewletsWindow();
    }
}
