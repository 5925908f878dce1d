using System.IO;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Paths of the running middleware.
    /// </summary>
    public static class MWPathHelper
    {
        /// <summary>
        /// Gets the folder of the middleware assembly, without a trailing separator. The installed
        /// culture folders (satellite resources) sit beneath it.
        /// </summary>
        /// <returns>The folder that holds the middleware assembly</returns>
        public static string GetExecutablePath()
        {
            return Path.GetDirectoryName(typeof(MWPathHelper).Assembly.Location);
        }
    }
}
