// Stand-in for the outside file-helper library: System.IO.Directory behind ISUDirectory.
using System;
using System.IO;
using Siemens.SAF.Utilities.Interfaces;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// Directory operations over System.IO.Directory; paths get <c>/</c> separators on Linux.
    /// </summary>
    public class SUDirectory : ISUDirectory
    {
        /// <summary>
        /// The files of a folder matching the pattern; fails if the folder is missing or unreadable.
        /// </summary>
        public ISUResult<string[]> GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrWhiteSpace(path) || searchPattern == null)
            {
                return SUResult<string[]>.Failed();
            }
            try
            {
                return SUResult<string[]>.Ok(Directory.GetFiles(SUPath.ToPlatformPath(path), searchPattern, searchOption));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return SUResult<string[]>.Failed();
            }
        }

        /// <summary>
        /// Creates the folder and its parents; true if it exists afterwards.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            try
            {
                return Directory.CreateDirectory(SUPath.ToPlatformPath(path)).Exists;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }
}
