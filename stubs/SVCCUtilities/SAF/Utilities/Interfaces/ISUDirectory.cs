// Stand-in for the outside file-helper library: directory operations.
using System.IO;

namespace Siemens.SAF.Utilities.Interfaces
{
    /// <summary>
    /// Directory operations that report failure instead of throwing.
    /// </summary>
    public interface ISUDirectory
    {
        /// <summary>The files of a folder that match a pattern.</summary>
        ISUResult<string[]> GetFiles(string path, string searchPattern, SearchOption searchOption);

        /// <summary>Creates a folder and its parents; true if it exists afterwards.</summary>
        bool CreateDirectory(string path);
    }
}
