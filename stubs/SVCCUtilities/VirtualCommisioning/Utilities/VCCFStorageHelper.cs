// Stand-in for the utilities library's compound-file storage helper: a storage of an OpenMcdf 3
// compound file.
using System;
using OpenMcdf;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A storage of a compound file opened by <see cref="VCCompoundFileHelper"/>; valid until the
    /// file is closed.
    /// </summary>
    internal class VCCFStorageHelper : IVCCFStorageHelper
    {
        private readonly Storage _storage;
        private readonly bool _writable;

        /// <summary>
        /// Wraps a storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="writable">False when the file is open read-only.</param>
        public VCCFStorageHelper(Storage storage, bool writable)
        {
            _storage = storage;
            _writable = writable;
        }

        /// <summary>
        /// An existing storage inside this one.
        /// </summary>
        public IVCResult<IVCCFStorageHelper> GetStorage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return new VCResult<IVCCFStorageHelper>();
            }

            try
            {
                Storage child;
                if (!_storage.TryOpenStorage(name, out child))
                {
                    return new VCResult<IVCCFStorageHelper>();
                }
                return new VCResult<IVCCFStorageHelper>(new VCCFStorageHelper(child, _writable), true);
            }
            catch (Exception e) when (VCCompoundFileHelper.IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Storage \"{0}\" can't be opened: {1}", name, e.Message);
                return new VCResult<IVCCFStorageHelper>();
            }
        }

        /// <summary>
        /// A storage inside this one to change, created when missing.
        /// </summary>
        public IVCResult<IVCCFStorageHelper> OpenOrCreateStorageForWriting(string name)
        {
            if (string.IsNullOrEmpty(name) || !_writable)
            {
                SLBTracer.Text(BTraceLevel.Err, "Storage \"{0}\" can't be written (no name or read-only file)!", name);
                return new VCResult<IVCCFStorageHelper>();
            }

            try
            {
                Storage child;
                if (!_storage.TryOpenStorage(name, out child))
                {
                    child = _storage.CreateStorage(name);
                }
                return new VCResult<IVCCFStorageHelper>(new VCCFStorageHelper(child, true), true);
            }
            catch (Exception e) when (VCCompoundFileHelper.IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Storage \"{0}\" can't be opened or created: {1}", name, e.Message);
                return new VCResult<IVCCFStorageHelper>();
            }
        }

        /// <summary>
        /// An existing stream in this storage.
        /// </summary>
        public IVCResult<IVCCFStreamHelper> GetStream(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return new VCResult<IVCCFStreamHelper>();
            }

            try
            {
                EntryInfo entry;
                if (!_storage.TryGetEntryInfo(name, out entry) || entry.Type != EntryType.Stream)
                {
                    return new VCResult<IVCCFStreamHelper>();
                }
                return new VCResult<IVCCFStreamHelper>(new VCCFStreamHelper(_storage, name, _writable), true);
            }
            catch (Exception e) when (VCCompoundFileHelper.IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" can't be looked up: {1}", name, e.Message);
                return new VCResult<IVCCFStreamHelper>();
            }
        }

        /// <summary>
        /// Creates an empty stream in this storage.
        /// </summary>
        public IVCResult<IVCCFStreamHelper> AddStream(string name)
        {
            if (string.IsNullOrEmpty(name) || !_writable)
            {
                SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" can't be created (no name or read-only file)!", name);
                return new VCResult<IVCCFStreamHelper>();
            }

            try
            {
                if (_storage.ContainsEntry(name))
                {
                    SLBTracer.Text(BTraceLevel.Err, "Entry \"{0}\" exists already!", name);
                    return new VCResult<IVCCFStreamHelper>();
                }

                using (_storage.CreateStream(name))
                {
                }
                return new VCResult<IVCCFStreamHelper>(new VCCFStreamHelper(_storage, name, true), true);
            }
            catch (Exception e) when (VCCompoundFileHelper.IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" can't be created: {1}", name, e.Message);
                return new VCResult<IVCCFStreamHelper>();
            }
        }
    }
}
