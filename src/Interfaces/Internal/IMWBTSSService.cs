namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Tool data (BTSS) access of the components, driven through perform commands.
    /// </summary>
    public interface IMWBTSSService
    {
        /// <summary>
        /// Asks all components to report tool data changes.
        /// </summary>
        bool RegisterForToolDataChanged();

        /// <summary>
        /// Asks all components to stop reporting tool data changes.
        /// </summary>
        bool UnregisterForToolDataChanged();

        /// <summary>
        /// Lets the components write the tool data (TO_INI) into the given file.
        /// </summary>
        /// <param name="destination">path of the file to write</param>
        bool UploadTO_INI(string destination);
    }
}
