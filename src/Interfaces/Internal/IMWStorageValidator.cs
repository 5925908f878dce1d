namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Checks that a file is a compound file (the storage format of a project).
    /// </summary>
    public interface IMWStorageValidator
    {
        /// <summary>
        /// True if the given file is a compound file.
        /// </summary>
        bool ValidateFile(string filePath);
    }
}
