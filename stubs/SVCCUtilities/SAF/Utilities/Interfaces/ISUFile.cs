// Stand-in for the outside file-helper library: file operations.
namespace Siemens.SAF.Utilities.Interfaces
{
    /// <summary>
    /// File operations that report failure instead of throwing.
    /// </summary>
    public interface ISUFile
    {
        /// <summary>Copies a file; true on success.</summary>
        bool Copy(string sourceFileName, string destFileName, bool overwrite);
    }
}
