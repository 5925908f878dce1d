// Stand-in for the outside file-helper library: one file, named by its path.
namespace Siemens.SAF.Utilities.Interfaces
{
    /// <summary>
    /// One file, named by its path.
    /// </summary>
    public interface ISUFileHelper
    {
        /// <summary>The file's path (with separators of this platform).</summary>
        string Path { get; }

        /// <summary>True if the file exists.</summary>
        bool Exists();
    }
}
