// Stand-in for the outside file-helper library: one file, over System.IO.File.
using System;
using System.IO;
using System.Text;
using Siemens.SAF.Utilities.Interfaces;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// One file, named by its path (<c>\</c> becomes <c>/</c> on Linux). Every operation reports
    /// failure as false instead of throwing. A helper made with <c>deleteOnDispose</c> owns its file
    /// (for example a temporary file) and deletes it when disposed.
    /// </summary>
    public class SUFileHelper : ISUFileHelper, IDisposable
    {
        private readonly bool _deleteOnDispose;
        private bool _disposed;

        /// <summary>
        /// Names the file; nothing is created or opened.
        /// </summary>
        /// <param name="path">The file's path.</param>
        /// <param name="deleteOnDispose">True if Dispose deletes the file.</param>
        public SUFileHelper(string path, bool deleteOnDispose = false)
        {
            Path = SUPath.ToPlatformPath(path);
            _deleteOnDispose = deleteOnDispose;
        }

        /// <summary>The file's path (with separators of this platform).</summary>
        public string Path { get; }

        /// <summary>True if the file exists.</summary>
        public bool Exists()
        {
            return !string.IsNullOrWhiteSpace(Path) && File.Exists(Path);
        }

        /// <summary>True if the file exists and is read-only.</summary>
        public bool IsReadOnly()
        {
            return Try(() => Exists() && (File.GetAttributes(Path) & FileAttributes.ReadOnly) != 0);
        }

        /// <summary>Copies the file to the destination.</summary>
        public bool CopyTo(string destFileName, bool overwrite)
        {
            return Try(() =>
            {
                File.Copy(Path, SUPath.ToPlatformPath(destFileName), overwrite);
                return true;
            });
        }

        /// <summary>Moves the file to the destination; with overwrite an existing destination is replaced.</summary>
        public bool MoveTo(string destFileName, bool overwrite)
        {
            string destination = SUPath.ToPlatformPath(destFileName);
            return Try(() =>
            {
                if (!Exists())
                {
                    return false;
                }
                if (File.Exists(destination))
                {
                    if (!overwrite)
                    {
                        return false;
                    }
                    File.SetAttributes(destination, File.GetAttributes(destination) & ~FileAttributes.ReadOnly);
                    File.Delete(destination);
                }
                File.Move(Path, destination);
                return true;
            });
        }

        /// <summary>Deletes the file; true if it is gone afterwards (also when it never existed).</summary>
        public bool Delete()
        {
            return Try(() =>
            {
                if (Exists())
                {
                    File.SetAttributes(Path, File.GetAttributes(Path) & ~FileAttributes.ReadOnly);
                    File.Delete(Path);
                }
                return !Exists();
            });
        }

        /// <summary>Sets (true) or clears (false) the file's read-only attribute.</summary>
        public bool SetReadAccess(bool readOnly)
        {
            return Try(() =>
            {
                FileAttributes attributes = File.GetAttributes(Path);
                attributes = readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly;
                File.SetAttributes(Path, attributes);
                return true;
            });
        }

        /// <summary>Sets the file's last write time to now; fails if the file is missing.</summary>
        public bool UpdateLastWriteTime()
        {
            return Try(() =>
            {
                if (!Exists())
                {
                    return false;
                }
                File.SetLastWriteTime(Path, DateTime.Now);
                return true;
            });
        }

        /// <summary>Appends the text (UTF-8) to the end of the file, creating the file if needed.</summary>
        public bool AppendTextToEnd(string text)
        {
            return Try(() =>
            {
                File.AppendAllText(Path, text ?? string.Empty, new UTF8Encoding(false));
                return true;
            });
        }

        /// <summary>Deletes the file if the helper was made with deleteOnDispose.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_deleteOnDispose)
            {
                Delete();
            }
        }

        /// <summary>The file's path.</summary>
        public override string ToString()
        {
            return Path;
        }

        private bool Try(Func<bool> action)
        {
            if (string.IsNullOrWhiteSpace(Path))
            {
                return false;
            }
            try
            {
                return action();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }
}
