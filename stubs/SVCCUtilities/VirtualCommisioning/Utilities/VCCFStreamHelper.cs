// Stand-in for the utilities library's compound-file stream helper: a stream of an OpenMcdf 3
// compound file, read and written as a whole.
using System;
using OpenMcdf;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A stream of a compound file opened by <see cref="VCCompoundFileHelper"/>, given by its
    /// storage and name and opened for each read or write; valid until the file is closed.
    /// </summary>
    internal class VCCFStreamHelper : IVCCFStreamHelper
    {
        private readonly Storage _storage;
        private readonly string _name;
        private readonly bool _writable;

        /// <summary>
        /// Names a stream of a storage.
        /// </summary>
        /// <param name="storage">The storage that holds the stream.</param>
        /// <param name="name">The stream's name.</param>
        /// <param name="writable">False when the file is open read-only.</param>
        public VCCFStreamHelper(Storage storage, string name, bool writable)
        {
            _storage = storage;
            _name = name;
            _writable = writable;
        }

        /// <summary>
        /// All bytes of the stream.
        /// </summary>
        public IVCResult<byte[]> GetData()
        {
            try
            {
                using (CfbStream stream = _storage.OpenStream(_name))
                {
                    byte[] data = new byte[stream.Length];
                    int total = 0;
                    while (total < data.Length)
                    {
                        int read = stream.Read(data, total, data.Length - total);
                        if (read <= 0)
                        {
                            SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" ended early!", _name);
                            return new VCResult<byte[]>();
                        }
                        total += read;
                    }
                    return new VCResult<byte[]>(data, true);
                }
            }
            catch (Exception e) when (VCCompoundFileHelper.IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" can't be read: {1}", _name, e.Message);
                return new VCResult<byte[]>();
            }
        }

        /// <summary>
        /// Replaces all bytes of the stream.
        /// </summary>
        public bool SetData(byte[] data)
        {
            if (data == null || !_writable)
            {
                SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" can't be written (no data or read-only file)!", _name);
                return false;
            }

            try
            {
                using (CfbStream stream = _storage.OpenStream(_name))
                {
                    stream.SetLength(0);
                    stream.Write(data, 0, data.Length);
                }
                return true;
            }
            catch (Exception e) when (VCCompoundFileHelper.IsStorageError(e))
            {
                SLBTracer.Text(BTraceLevel.Err, "Stream \"{0}\" can't be written: {1}", _name, e.Message);
                return false;
            }
        }
    }
}
