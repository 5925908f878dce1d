/*
 * A public facade that builds an MWToolDataServiceImpl around a temporary file and file-system
 * helpers. It forwards start, stop, status, copy and event subscription to that implementation.
 * Each forwarding member first checks that the implementation exists; if it does not, it traces an
 * error and returns false, or does nothing for the event accessors. The facade's own OnVCEvent
 * stays empty, because the implementation registers its own handler with the event service when it
 * is started.
 */
using System;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The Tool Data Service.
    /// </summary>
    public class MWToolDataService : IMWToolDataService, IVMxEventListener
    {
        #region Fields

        private readonly MWToolDataServiceImpl _impl;
        /// <summary>
        /// Because this lock is static, subscribe and unsubscribe calls from all instances of this
        /// class are serialized against one another.
        /// </summary>
        private static readonly object _eventLock = new object();

        #endregion

        /// <summary>
        /// The constructor is mainly used if the dependency injection is not performed via MEF.
        /// </summary>
        public MWToolDataService(IMWServiceProvider serviceProvider, IMWBTSSService btssService)
        {
            // Path.GetTempFileName creates an empty file with a unique name and returns its path.
            // Each facade instance therefore gets its own file, which serves as the upload target
            // and as the copy source.
            _impl = new MWToolDataServiceImpl(serviceProvider, btssService, new SUFileHelper(System.IO.Path.GetTempFileName(), true), new SUFile(), new SUPath(), new SUDirectory());
        }

        /// <see cref="IMWToolDataService.TO_INIUpdatedEvent"></see>
        public event EventHandler TO_INIUpdatedEvent
        {
            // Handlers are attached directly to the implementation's event, so the sender that
            // subscribers receive is the implementation object, not this facade.
            add
            {
                lock (_eventLock)
                {
                    if (_impl == null)
                    {
                        SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access impl!");
                        return;
                    }

                    _impl.TO_INIUpdatedEvent += value;
                }
            }

            remove
            {
                lock (_eventLock)
                {
                    if (_impl == null)
                    {
                        SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access impl!");
                        return;
                    }

                    _impl.TO_INIUpdatedEvent -= value;
                }
            }
        }

        /// <see cref="IMWToolDataService.CreateDirectoryAndCopyTO_INIToDestination"></see>
        public bool CreateDirectoryAndCopyTO_INIToDestination(string destination)
        {
            if (_impl == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access impl!");
                return false;
            }

            // The destination is passed on unchecked. The implementation returns false unless the
            // service has been started.
            return _impl.CreateDirectoryAndCopyTO_INIToDestination(destination);
        }

        /// <see cref="IVMxService.StartService"></see>
        public bool StartService()
        {
            if (_impl == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access impl!");
                return false;
            }

            // Starting is what hooks the implementation into the event service. Until this
            // succeeds, no event triggers a registration or an upload.
            return _impl.StartService();
        }

        /// <see cref="IVMxService.StopService"></see>
        public bool StopService()
        {
            if (_impl == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access impl!");
                return false;
            }

            return _impl.StopService();
        }

        /// <see cref="IVMxService.IsServiceRunning"></see>
        public bool IsServiceRunning()
        {
            if (_impl == null)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access impl!");
                return false;
            }

            return _impl.IsServiceRunning();
        }

        /// <see cref="IVMxEventListener.OnVCEvent"></see>
        [Obsolete()]
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // will never be used, OnVCEvent is only existing because of legacy code
        }
    }
}
