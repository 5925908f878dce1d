// Stand-in for the outside file-helper library: one folder, over System.IO.Directory.
using System;
using System.IO;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// One folder, named by its path (<c>\</c> becomes <c>/</c> on Linux). A helper made with
    /// <c>deleteOnDispose</c> owns its folder and deletes it (with its content) when disposed.
    /// </summary>
    public class SUDirHelper : IDisposable
    {
        private readonly string _path;
        private readonly bool _deleteOnDispose;
        private bool _disposed;

        /// <summary>
        /// Names the folder; nothing is created.
        /// </summary>
        /// <param name="path">The folder's path.</param>
        /// <param name="deleteOnDispose">True if Dispose deletes the folder.</param>
        public SUDirHelper(string path, bool deleteOnDispose = false)
        {
            _path = SUPath.ToPlatformPath(path);
            _deleteOnDispose = deleteOnDispose;
        }

        /// <summary>True if the folder exists.</summary>
        public bool Exists()
        {
            return !string.IsNullOrWhiteSpace(_path) && Directory.Exists(_path);
        }

        /// <summary>Creates the folder and its parents; true if it exists afterwards.</summary>
        public bool Create()
        {
            if (string.IsNullOrWhiteSpace(_path))
            {
                return false;
            }
            try
            {
                return Directory.CreateDirectory(_path).Exists;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>Deletes the folder if the helper was made with deleteOnDispose.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_deleteOnDispose && Exists())
            {
                try
                {
                    Directory.Delete(_path, true);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // The folder stays; nothing else to do while disposing.
                }
            }
        }

        /// <summary>The folder's path.</summary>
        public override string ToString()
        {
            return _path;
        }
    }
}
