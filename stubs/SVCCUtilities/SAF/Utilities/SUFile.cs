// Stand-in for the outside file-helper library: System.IO.File behind ISUFile.
using System;
using System.IO;
using Siemens.SAF.Utilities.Interfaces;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// File operations over System.IO.File; paths get <c>/</c> separators on Linux.
    /// </summary>
    public class SUFile : ISUFile
    {
        /// <summary>
        /// Copies a file; false if the source is missing, the target exists without overwrite, or IO fails.
        /// </summary>
        public bool Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            if (string.IsNullOrWhiteSpace(sourceFileName) || string.IsNullOrWhiteSpace(destFileName))
            {
                return false;
            }
            try
            {
                File.Copy(SUPath.ToPlatformPath(sourceFileName), SUPath.ToPlatformPath(destFileName), overwrite);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }
}
