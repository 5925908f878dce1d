// Stand-in for the outside file-helper library: System.IO.Path behind ISUPath.
using System;
using System.IO;
using Siemens.SAF.Utilities.Interfaces;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// Path operations over System.IO.Path. Every path handed in has its <c>\</c> turned into <c>/</c>
    /// where <c>/</c> is the separator (Linux), so Windows-style paths from the callers work there.
    /// </summary>
    public class SUPath : ISUPath
    {
        /// <summary>
        /// Joins two path parts; fails for null parts or invalid characters.
        /// </summary>
        public ISUResult<string> Combine(string path1, string path2)
        {
            if (path1 == null || path2 == null)
            {
                return SUResult<string>.Failed();
            }
            try
            {
                return SUResult<string>.Ok(Path.Combine(ToPlatformPath(path1), ToPlatformPath(path2)));
            }
            catch (ArgumentException)
            {
                return SUResult<string>.Failed();
            }
        }

        /// <summary>
        /// The parent folder of a path; fails for a blank path or a root (which has no parent).
        /// </summary>
        public ISUResult<string> GetDirectoryName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return SUResult<string>.Failed();
            }
            try
            {
                string directory = Path.GetDirectoryName(ToPlatformPath(path));
                return new SUResult<string>(directory, directory != null);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is PathTooLongException)
            {
                return SUResult<string>.Failed();
            }
        }

        /// <summary>
        /// The file name with extension; fails for a blank path.
        /// </summary>
        public ISUResult<string> GetFileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return SUResult<string>.Failed();
            }
            try
            {
                return SUResult<string>.Ok(Path.GetFileName(ToPlatformPath(path)));
            }
            catch (ArgumentException)
            {
                return SUResult<string>.Failed();
            }
        }

        /// <summary>
        /// Turns <c>\</c> into the platform separator where that is <c>/</c>; null stays null.
        /// </summary>
        internal static string ToPlatformPath(string path)
        {
            if (path == null || Path.DirectorySeparatorChar != '/')
            {
                return path;
            }
            return path.Replace('\\', '/');
        }
    }
}
