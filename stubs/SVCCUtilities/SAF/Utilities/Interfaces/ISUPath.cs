// Stand-in for the outside file-helper library: path operations.
namespace Siemens.SAF.Utilities.Interfaces
{
    /// <summary>
    /// Path operations that report failure instead of throwing.
    /// </summary>
    public interface ISUPath
    {
        /// <summary>Joins two path parts.</summary>
        ISUResult<string> Combine(string path1, string path2);

        /// <summary>The parent folder of a path.</summary>
        ISUResult<string> GetDirectoryName(string path);

        /// <summary>The file name (with extension) of a path.</summary>
        ISUResult<string> GetFileName(string path);
    }
}
