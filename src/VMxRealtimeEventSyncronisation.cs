/*
 * Carries the names of two named semaphores, built from a module name and a unique client name, as
 * a data contract so that the names travel with the object. The semaphores themselves are made
 * later by CreateSyncObjects on the executing side and exposed through the SyncElement properties;
 * only the names are serialised. Dispose releases both semaphores and clears the names.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Small SyncObject wich hand back the sync object name(s) for later creation (MainThread(Execute) will creat it)
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxRealtimeEventSyncronisation")]
    public class VMxRealtimeEventSyncronisation : IVMxRealtimeEventSyncronisationV1, IDisposable
    {
        /// <summary>
        /// The data contract serializer still fills these private setters on the receiving side.
        /// </summary>
        [DataMember]
        public string SyncElementExecuteDoneName { get; private set; }
        [DataMember]
        public string SyncElementTransactDoneName { get; private set; }

        /// <summary>
        /// Null until CreateSyncObjects runs and again after Dispose; the getters below return
        /// these fields as they are.
        /// </summary>
        private VCSemaphore _executeDoneSem = null;
        private VCSemaphore _transactDoneSem = null;

        public VMxRealtimeEventSyncronisation(string moduleName, string uniqueClientName)
        {
            SyncElementExecuteDoneName = CreateSemaphoreName("ExecuteDone", moduleName, uniqueClientName);
            SyncElementTransactDoneName = CreateSemaphoreName("TransactDone", moduleName, uniqueClientName);
        }

        public VCSemaphore SyncElementExecuteDone { get { return _executeDoneSem; } }
        public VCSemaphore SyncElementTransactDone { get { return _transactDoneSem; } }

        /// <summary>
        /// Create shared sync objects.
        /// should be created in the same time/function on the execute side (e.g. the main thread!)
        /// </summary>
        /// <returns>return true if creation done successfully</returns>
        public bool CreateSyncObjects()
        {
            if(string.IsNullOrWhiteSpace(SyncElementExecuteDoneName) || string.IsNullOrWhiteSpace(SyncElementTransactDoneName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "empty semaphore names!");
                return false;
            }

            // Both objects are assigned before either Create runs. If a Create fails and false is
            // returned, Dispose still releases what was constructed.
            _executeDoneSem = new VCSemaphore(SyncElementExecuteDoneName);
            _transactDoneSem = new VCSemaphore(SyncElementTransactDoneName);
            if (!_executeDoneSem.Create(0, 1))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "can't create semaphore {0}!", SyncElementExecuteDoneName);
                return false;
            }
            if (!_transactDoneSem.Create(0, 1))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "can't create semaphore {0}!", SyncElementTransactDoneName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Joins prefix, module and client with underscores; for example ("ExecuteDone", "Axis",
        /// "C1") gives "ExecuteDone_Axis_C1". A blank module or client name yields an empty string,
        /// which CreateSyncObjects rejects.
        /// </summary>
        private string CreateSemaphoreName(string semPrefix, string moduleName, string uniqueClientName)
        {
            if (string.IsNullOrWhiteSpace(moduleName) || string.IsNullOrWhiteSpace(uniqueClientName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "empty semaphore name!");
                return "";
            }

            return semPrefix + "_" + moduleName + "_" + uniqueClientName;
        }

        #region IDisposable Support

        /// <summary>
        /// Makes a second Dispose a no-op.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The public Dispose passes true here; with false nothing is released and the
                // object is only marked disposed.
                if (disposing)
                {
                    if (_executeDoneSem != null)
                    {
                        _executeDoneSem.Dispose();
                        _executeDoneSem = null;
                    }

                    if (_transactDoneSem != null)
                    {
                        _transactDoneSem.Dispose();
                        _transactDoneSem = null;
                    }

                    // With the names cleared, any later CreateSyncObjects call fails its
                    // empty-name check instead of recreating the semaphores.
                    SyncElementExecuteDoneName = "";
                    SyncElementTransactDoneName = "";
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable Support
    }
}
