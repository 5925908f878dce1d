// Stand-in for the utilities library's VCCompoundFileHelper: compound files (.vcp projects) over
// the OpenMcdf 3 library, written in transacted mode.
using System;
using System.Collections.Generic;
using System.IO;
using OpenMcdf;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Access to one compound file at a time. Read-only opens read the file as it is; writable
    /// opens are transacted, so the file changes only on <see cref="Commit"/> and
    /// <see cref="Close"/> without a commit leaves it as it was. Not thread safe.
    /// </summary>
    public class VCCompoundFileHelper : IVCCompoundFileHelper
    {
        private RootStorage _rootStorage;
        private bool _readOnly;
        private string _path;

        /// <summary>
        /// Opens an existing compound file; a file opened before is closed first (its
        /// uncommitted changes are dropped).
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="readOnly">True to only read it; false to change it (transacted).</param>
        /// <returns>True when the file is open.</returns>
        public bool OpenCompoundFile(string path, bool readOnly)
        {
            Close();

            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                SLBTracer.Text(BTraceLevel.Err, "Compound file \"{0}\" not found!", path);
                return false;
            }

            try
            {
                _rootStorage = readOnly
                    ? RootStorage.OpenRead(path, StorageModeFlags.None)
                    : RootStorage.Open(path, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.Transacted);
                _readOnly = readOnly;
                _path = path;
                return true;
            }
            catch (Exception e) when (IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Compound file \"{0}\" can't be opened: {1}", path, e.Message);
                _rootStorage = null;
                return false;
            }
        }

        /// <summary>
        /// The root storage of the open file.
        /// </summary>
        /// <returns>The root storage; a failure when no file is open.</returns>
        public IVCResult<IVCCFStorageHelper> OpenRootStorage()
        {
            if (_rootStorage == null)
            {
                SLBTracer.Trace(BTraceLevel.Err, "No compound file is open!");
                return new VCResult<IVCCFStorageHelper>();
            }

            return new VCResult<IVCCFStorageHelper>(new VCCFStorageHelper(_rootStorage, !_readOnly), true);
        }

        /// <summary>
        /// Writes the changes made since opening (or the last commit) to the file.
        /// </summary>
        /// <param name="consolidate">True to also give back the space that unused sectors take.</param>
        /// <returns>True when the changes are in the file; false when no file is open for
        /// writing or writing failed.</returns>
        public bool Commit(bool consolidate)
        {
            if (_rootStorage == null || _readOnly)
            {
                SLBTracer.Trace(BTraceLevel.Err, "No compound file is open for writing!");
                return false;
            }

            try
            {
                _rootStorage.Commit();
                if (consolidate)
                {
                    _rootStorage.Flush(true);
                }
                return true;
            }
            catch (Exception e) when (IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Changes to compound file \"{0}\" can't be committed: {1}", _path, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes the file; changes not committed are dropped.
        /// </summary>
        public void Close()
        {
            if (_rootStorage == null)
            {
                return;
            }

            try
            {
                _rootStorage.Dispose();
            }
            catch (Exception e) when (IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Compound file \"{0}\" can't be closed: {1}", _path, e.Message);
            }
            _rootStorage = null;
            _path = null;
        }

        /// <summary>
        /// The exceptions the compound file library raises for missing entries, broken files,
        /// refused access and objects of a closed file.
        /// </summary>
        internal static bool IsStorageError(Exception e)
        {
            return e is IOException
                || e is FormatException
                || e is UnauthorizedAccessException
                || e is NotSupportedException
                || e is InvalidOperationException
                || e is ArgumentException
                || e is KeyNotFoundException;
        }
    }
}
