// Stand-in for the utilities library's VCSemaphore: a named semaphore, shared by name within this
// process (named kernel objects are process-local under Mono anyway).
using System;
using System.Collections.Generic;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A named semaphore. The constructor only names it; <see cref="Create(int, int, out bool)"/>
    /// creates it, or joins the one that another instance of this process created under the same
    /// name. Lock and release never block:
    /// <see cref="TryLock"/> makes sure the semaphore is locked (it takes a free count if there is
    /// one, and succeeds as well when none is free) and <see cref="Release"/> makes sure it is
    /// signalled (at the maximum count it stays signalled and succeeds). Both fail only when the
    /// semaphore was not created or is disposed. Waiting is done on <see cref="GetWaitHandle"/>.
    /// A count released while a thread waits in <see cref="VCMultipleSemaphoreHandler.WaitAny"/>
    /// belongs to that thread, as a Windows semaphore hands it over at once: TryLock leaves it
    /// (Mono would let the releasing thread take it back first).
    /// </summary>
    public class VCSemaphore : IDisposable
    {
        /// <summary>
        /// A created semaphore and the number of instances using it.
        /// </summary>
        private sealed class SharedSemaphore
        {
            public Semaphore Semaphore;
            public int Users;
        }

        private static readonly Dictionary<string, SharedSemaphore> SharedSemaphores = new Dictionary<string, SharedSemaphore>();

        /// <summary>Threads waiting in VCMultipleSemaphoreHandler.WaitAny, per handle.</summary>
        private static readonly Dictionary<WaitHandle, int> Waiters = new Dictionary<WaitHandle, int>();

        private readonly string _name;
        private readonly object _lock = new object();
        private SharedSemaphore _shared;
        private bool _disposed;

        /// <summary>
        /// Names a semaphore; nothing is created yet.
        /// </summary>
        /// <param name="name">The name the semaphore is shared under.</param>
        public VCSemaphore(string name)
        {
            _name = name ?? string.Empty;
        }

        /// <summary>
        /// The name of the semaphore.
        /// </summary>
        public string GetName()
        {
            return _name;
        }

        /// <summary>
        /// Creates the semaphore or joins an existing one of the same name.
        /// </summary>
        /// <param name="initialCount">Free counts of a newly created semaphore.</param>
        /// <param name="maximumCount">Maximum count of a newly created semaphore.</param>
        /// <returns>True when the semaphore can be used.</returns>
        public bool Create(int initialCount, int maximumCount)
        {
            bool exists;
            return Create(initialCount, maximumCount, out exists);
        }

        /// <summary>
        /// Creates the semaphore or joins an existing one of the same name; the counts apply only
        /// when it is newly created.
        /// </summary>
        /// <param name="initialCount">Free counts of a newly created semaphore.</param>
        /// <param name="maximumCount">Maximum count of a newly created semaphore.</param>
        /// <param name="exists">True when the semaphore existed before this call.</param>
        /// <returns>True when the semaphore can be used.</returns>
        public bool Create(int initialCount, int maximumCount, out bool exists)
        {
            exists = false;
            lock (_lock)
            {
                if (_disposed || string.IsNullOrEmpty(_name))
                {
                    SLBTracer.Text(BTraceLevel.Err, "Semaphore \"{0}\" is disposed or has no name.", _name);
                    return false;
                }

                if (_shared != null)
                {
                    exists = true;
                    return true;
                }

                lock (SharedSemaphores)
                {
                    SharedSemaphore shared;
                    if (SharedSemaphores.TryGetValue(_name, out shared))
                    {
                        exists = true;
                    }
                    else
                    {
                        if (maximumCount < 1 || initialCount < 0 || initialCount > maximumCount)
                        {
                            SLBTracer.Text(BTraceLevel.Err, "Semaphore \"{0}\": invalid counts {1}/{2}.", _name, initialCount, maximumCount);
                            return false;
                        }

                        shared = new SharedSemaphore { Semaphore = new Semaphore(initialCount, maximumCount) };
                        SharedSemaphores.Add(_name, shared);
                    }

                    shared.Users++;
                    _shared = shared;
                }
            }

            return true;
        }

        /// <summary>
        /// Makes sure the semaphore is locked: takes a free count if there is one, without
        /// blocking.
        /// </summary>
        /// <returns>False when the semaphore was not created or is disposed.</returns>
        public bool TryLock()
        {
            Semaphore semaphore = GetSemaphore();
            if (semaphore == null)
            {
                return false;
            }

            try
            {
                lock (Waiters)
                {
                    if (!Waiters.ContainsKey(semaphore))
                    {
                        semaphore.WaitOne(0);
                    }
                }
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes sure the semaphore is signalled: gives one count back; at the maximum count it
        /// stays as it is.
        /// </summary>
        /// <returns>False when the semaphore was not created or is disposed.</returns>
        public bool Release()
        {
            Semaphore semaphore = GetSemaphore();
            if (semaphore == null)
            {
                return false;
            }

            try
            {
                semaphore.Release();
                return true;
            }
            catch (SemaphoreFullException)
            {
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// The handle to wait on, or null when the semaphore was not created or is disposed.
        /// </summary>
        public WaitHandle GetWaitHandle()
        {
            return GetSemaphore();
        }

        /// <summary>
        /// Leaves the semaphore; the last instance of a name closes it.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                if (_shared == null)
                {
                    return;
                }

                lock (SharedSemaphores)
                {
                    _shared.Users--;
                    if (_shared.Users == 0)
                    {
                        SharedSemaphores.Remove(_name);
                        _shared.Semaphore.Dispose();
                    }
                }
                _shared = null;
            }
        }

        /// <summary>
        /// Counts threads in (delta 1) or out of (delta -1) a wait for the handles.
        /// </summary>
        internal static void CountWaiter(WaitHandle[] handles, int delta)
        {
            lock (Waiters)
            {
                foreach (WaitHandle handle in handles)
                {
                    int count;
                    Waiters.TryGetValue(handle, out count);
                    count += delta;
                    if (count > 0)
                    {
                        Waiters[handle] = count;
                    }
                    else
                    {
                        Waiters.Remove(handle);
                    }
                }
            }
        }

        private Semaphore GetSemaphore()
        {
            lock (_lock)
            {
                return _disposed || _shared == null ? null : _shared.Semaphore;
            }
        }
    }
}
