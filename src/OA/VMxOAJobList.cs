using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware.OA
{
    /// <summary>
    /// A job list of an OA client: a named memory-mapped file that the components open by the
    /// name they get with the perform command RegisterJobList. Layout (little-endian):
    /// bytes 0..3 uint32 number of jobs N, then N uint32 job ids from byte 4 on; room for
    /// "size" job ids, so the map is 4 + 4 * size bytes long.
    /// </summary>
    public class VMxOAJobList : IMWOAJobList
    {
        private const int CountSize = sizeof(uint);
        private const int JobSize = sizeof(uint);

        private readonly object _syncRoot = new object();
        private readonly string _name;
        private readonly ulong _size;
        private MemoryMappedFile _map;
        private MemoryMappedViewAccessor _view;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOAJobList"/> class; Create makes the map.
        /// </summary>
        /// <param name="jobListName">Name of the memory-mapped file.</param>
        /// <param name="jobListSize">Number of job ids the list can hold.</param>
        public VMxOAJobList(string jobListName, ulong jobListSize)
        {
            _name = jobListName;
            _size = jobListSize;
        }

        /// <summary>
        /// Creates the map, or opens it when it exists already; a new map holds no jobs.
        /// </summary>
        public bool Create()
        {
            lock (_syncRoot)
            {
                if (_view != null)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Job list {0} is already created!", _name);
                    return false;
                }
                if (string.IsNullOrEmpty(_name) || _size == 0 || _size > (uint.MaxValue - CountSize) / JobSize)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid job list {0} of size {1}!", _name, _size);
                    return false;
                }

                try
                {
                    _map = MemoryMappedFile.CreateOrOpen(_name, CountSize + (long)_size * JobSize);
                    _view = _map.CreateViewAccessor();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't create job list {0}: {1}", _name, e.Message);
                    CloseMap();
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Closes the map.
        /// </summary>
        public bool Close()
        {
            lock (_syncRoot)
            {
                if (_view == null)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Job list {0} is not created!", _name);
                    return false;
                }

                CloseMap();
                return true;
            }
        }

        /// <summary>
        /// Removes all jobs.
        /// </summary>
        public bool Clear()
        {
            return Write(new uint[0], false);
        }

        /// <summary>
        /// Appends one job.
        /// </summary>
        public bool InsertJob(uint jobID)
        {
            return Write(new[] { jobID }, true);
        }

        /// <summary>
        /// Replaces all jobs by the given ones.
        /// </summary>
        public bool SetJobArray(uint[] jobArray)
        {
            return Write(jobArray, false);
        }

        /// <summary>
        /// Appends the given jobs.
        /// </summary>
        public bool InsertJobArray(uint[] jobArray)
        {
            return Write(jobArray, true);
        }

        /// <summary>
        /// Writes the jobs behind the present ones (append) or from the start; refuses, and
        /// changes nothing, when they do not fit.
        /// </summary>
        private bool Write(uint[] jobs, bool append)
        {
            if (jobs == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No jobs given!");
                return false;
            }

            lock (_syncRoot)
            {
                if (_view == null)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Job list {0} is not created!", _name);
                    return false;
                }

                uint start = append ? _view.ReadUInt32(0) : 0;
                if ((ulong)start + (ulong)jobs.Length > _size)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Job list {0} is full!", _name);
                    return false;
                }

                _view.WriteArray(CountSize + (long)start * JobSize, jobs, 0, jobs.Length);
                _view.Write(0, start + (uint)jobs.Length);
                return true;
            }
        }

        private void CloseMap()
        {
            _view?.Dispose();
            _view = null;
            _map?.Dispose();
            _map = null;
        }
    }
}
