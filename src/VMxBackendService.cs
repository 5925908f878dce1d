using System;
using System.Collections.ObjectModel;
using Siemens.VirtualPlatform.Middleware;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

// ReSharper disable once CheckNamespace
namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// WCF hosts one shared instance for all calls, and calls are not marshalled to a
    /// synchronization context. Concurrent requests can therefore reach the same implementation
    /// object. Exception details are included in faults sent to clients.
    /// </summary>
    [ServiceBehavior(
        IgnoreExtensionDataObject = true,
        InstanceContextMode = InstanceContextMode.Single,
        IncludeExceptionDetailInFaults = true,
        UseSynchronizationContext = false)]
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class VMxBackendService : IMWBackendService
    {
        /// <summary>
        /// Set only in the constructor, so it is non-null after construction. The null checks below
        /// log "Can't access impl!" and return a failure value if it is ever null.
        /// </summary>
        private readonly VMxBackendServiceImpl _vmxBackendServiceImpl;

        #region [Constructor]

        /// <summary>
        /// Each service instance creates its own VMxBackendManager. With single instance mode that
        /// means one manager for the host's lifetime.
        /// </summary>
        public VMxBackendService(IMWServiceProvider serviceProvider)
        {
            IMWBackendManager backendManager = new VMxBackendManager();
            _vmxBackendServiceImpl = new VMxBackendServiceImpl(serviceProvider, backendManager);
        }

        #endregion

        #region [IVMxService]

        /// <summary>
        /// Starts the VMxApp service.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the service is started; otherwise <c>falses</c> if the service could not be started.
        /// </returns>
        public bool StartService()
        {
            // Every member below follows the same pattern: log, return a failure value if the
            // implementation is missing, otherwise delegate unchanged.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.StartService();
        }

        /// <summary>
        /// Stops the VMxApp service.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the service is stopped; otherwise <c>falses</c> if the service could not be stopped.
        /// </returns>
        public bool StopService()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.StopService();
        }

        /// <summary>
        /// Returns false both when the service is stopped and when the implementation is missing,
        /// so callers cannot tell the two apart.
        /// </summary>
        public bool IsServiceRunning()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.IsServiceRunning();
        }

        /// <summary>
        /// Called when [vc event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IVMxEventArgsV1"/> instance containing the event data.</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // Events are dropped after logging when there is no implementation. The sender does
            // not learn that the event was not handled.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return;
            }
            _vmxBackendServiceImpl.OnVCEvent(sender, args);
        }

        #endregion
        
        #region [IVMxBackendServiceImpl]
        /// <summary>
        /// Determines whether [has installed solutions].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [has installed solutions]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasInstalledBackends()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.HasInstalledBackends();
        }
        
        /// <summary>
        /// Determines whether [has joined solution].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [has joined solution]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasJoinedBackend()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.HasJoinedBackend();
        }
        
        /// <summary>
        /// Disowns the solution.
        /// </summary>
        /// <returns>
        /// <c>true</c> if [disown current selected solution]; otherwise, <c>false</c>.
        /// </returns>
        public bool DisownBackend()
        {
            // Releases the joined backend through the implementation. A false result may mean
            // either that nothing was joined or that the implementation is missing.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.DisownBackend();
        }

        /// <summary>
        /// Determines whether [has installed solution] [the specified version].
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>
        /// <c>true</c> if [has installed solution] [the specified version]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasInstalledBackend(IVMxVersionV1 version)
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.HasInstalledBackend(version);
        }

        /// <summary>
        /// Gets the installed solution version.
        /// </summary>
        /// <param name="displayVersion">Display version</param>
        /// <returns>
        /// The <see cref="IVMxVersionV1" /> instance of the installed solution version;  otherwise, <c>null</c>.
        /// </returns>
        public IVCResult<IVMxBackendIdentityV1> GetInstalledBackendVersion(string displayVersion)
        {
            // Failure is an unsuccessful VCResult, not null, despite the summary above. Callers
            // should test Succeeded.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<IVMxBackendIdentityV1>();
            }
            return _vmxBackendServiceImpl.GetInstalledBackendVersion(displayVersion);
        }

        /// <summary>
        /// Gets the installed solution versions.
        /// </summary>
        /// <returns>
        /// The ReadOnlyCollection of <see cref="IVMxBackendIdentityV1" /> instance; otherwise, <c>null</c>.
        /// </returns>
        public IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> GetInstalledBackendCollection()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<ReadOnlyCollection<IVMxBackendIdentityV1>>();
            }
            return _vmxBackendServiceImpl.GetInstalledBackendCollection();
        }
        
        /// <summary>
        /// Gets or sets the solution information.
        /// </summary>
        /// <value>
        /// The solution information.
        /// </value>
        public IVMxBackendIdentityV1 CurrentlySelectedBackendInfo
        {
            // The getter returns null both when nothing is selected and when the implementation is
            // missing.
            get
            {
                if (_vmxBackendServiceImpl == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                    return null;
                }
                return _vmxBackendServiceImpl.CurrentlySelectedBackendInfo;
            }
            set
            {
                // With no implementation, an assignment is logged and dropped, so a later read
                // will not return the assigned value.
                if (_vmxBackendServiceImpl == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                    return;
                }
                _vmxBackendServiceImpl.CurrentlySelectedBackendInfo = value;
            }
        }

        /// <summary>
        /// Gets the current selected solution version.
        /// </summary>
        /// <returns>
        /// The <see cref="string" /> instance of of current selected solution display
        /// version; otherwise, <c>null</c>.
        /// </returns>
        public IVCResult<string> GetCurrentlySelectedBackendDisplayVersion()
        {
            // Unlike the other result-returning members, this path returns null instead of an
            // empty VCResult. Callers must null-check before reading Succeeded.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return null;
            }
            return _vmxBackendServiceImpl.GetCurrentlySelectedBackendDisplayVersion();
        }

        /// <summary>
        /// Gets the current backend config file.
        /// </summary>
        /// <returns>
        /// The backend configuration file path
        /// </returns>
        public IVCResult<string> GetCurrentBackendConfigFile()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<string>();
            }
            return _vmxBackendServiceImpl.GetCurrentBackendConfigFile();
        }

        /// <summary>
        /// Gets the current backend path.
        /// </summary>
        /// <returns>
        /// Path of the currently selected backend; <c>null</c> otherwise.
        /// </returns>
        public IVCResult<string> GetCurrentBackendPath()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<string>();
            }
            return _vmxBackendServiceImpl.GetCurrentBackendPath();
        }

        /// <summary>
        /// Joins the backend.
        /// </summary>
        /// <param name="version">The backend identity.</param>
        /// <returns>
        /// <c>true</c> if [join backend] [the specified version]; otherwise, <c>false</c>.
        /// </returns>
        public bool JoinBackend(IVMxBackendIdentityV1 version)
        {
            // Joining with a given identity is decided entirely by the implementation. This
            // wrapper adds only the missing-implementation guard.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.JoinBackend(version);
        }

        /// <summary>
        /// Gets the backend display version.
        /// </summary>
        /// <param name="backendIdentity">The backend identity.</param>
        /// <returns>Version of the backend</returns>
        public IVCResult<string> GetBackendDisplayVersion(IVMxBackendIdentityV1 backendIdentity)
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<string>();
            }
            return _vmxBackendServiceImpl.GetBackendDisplayVersion(backendIdentity);
        }
        
        /// <summary>
        /// Gets the backend template path.
        /// </summary>
        /// <param name="displayVersion">The backend version.</param>
        /// <returns>Template path of the backend version</returns>
        public IVCResult<string> GetBackendTemplatePath(string displayVersion)
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<string>();
            }
            return _vmxBackendServiceImpl.GetBackendTemplatePath(displayVersion);
        }

        /// <summary>
        /// Gets the display versions of all installed backends.
        /// </summary>
        /// <returns>
        /// List of all installed backend display versions
        /// </returns>
        public IVCResult<ReadOnlyCollection<string>> GetDisplayVersionsOfAllInstalledBackends()
        {
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<ReadOnlyCollection<string>>();
            }
            return _vmxBackendServiceImpl.GetDisplayVersionsOfAllInstalledBackends();
        }
        
        /// <summary>
        /// Gets the memory card directory for the 3D Simulation.
        /// </summary>
        /// <returns>The path to the memory card 3D model</returns>
        public IVCResult<string> GetMemoryCardDirectory()
        {
            // An unsuccessful VCResult here may mean either that no directory was found or that
            // the implementation is missing.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return new VCResult<string>();
            }
            return _vmxBackendServiceImpl.GetMemoryCardDirectory();
        }

        /// <summary>
        /// Determines if the memory card has a 3D model.
        /// </summary>
        /// <returns>true if memory card has a 3D model otherwise false</returns>
        public bool HasMemoryCard3DModell()
        {
            // False covers three cases: no 3D model on the memory card, an implementation that
            // could not determine it, and a missing implementation.
            if (_vmxBackendServiceImpl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access impl!");
                return false;
            }
            return _vmxBackendServiceImpl.HasMemoryCard3DModell();
        }
        #endregion
    }
}
