namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Work data of the components, kept in the project file.
    /// </summary>
    public interface IMWWorkDataService
    {
        /// <summary>
        /// Lets the components load their work data from the given project file.
        /// </summary>
        bool LoadWorkData(string strProjectFilePath);

        /// <summary>
        /// Lets the components save their work data into the given project file.
        /// </summary>
        bool SaveWorkData(string strProjectFilePath);
    }
}
