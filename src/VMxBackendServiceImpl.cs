namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Siemens.SAF.Libraries.Infrastructure.BTrace;
    using Siemens.SAF.Utilities;
    using Siemens.VirtualCommisioning.Utilities;
    using Siemens.VirtualPlatform.Middleware.Interfaces;
    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    internal class VMxBackendServiceImpl :
        IMWBackendService,
        IVMxBackendServiceV1
    {
        #region Fields
        private readonly IMWServiceProvider _serviceProvider;
        private readonly IMWBackendManager _mwBackendManager;

        private bool _vmxServiceRunning;
        private bool _backendJoined;
        #endregion

        #region  Constructors
        public VMxBackendServiceImpl(IMWServiceProvider serviceProvider, IMWBackendManager backendManager)
        {
            _serviceProvider = serviceProvider;
            _mwBackendManager = backendManager;
            _vmxServiceRunning = false;
            _backendJoined = false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Registers services needed by loaded dlls, calls various assignments and configures loaded middleware components.
        /// </summary>
        /// <returns>Returns false if the components could not be set up properly.</returns>
        private bool SetupRegisteredComponents()
        {
            // All three services are needed by the steps below; the event sender must be
            // registered before ids are assigned so that components get their callback first.
            if (_serviceProvider == null || _serviceProvider.ComponentService == null || _serviceProvider.EventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access services!");
                return false;
            }

            // Each step runs only when the previous one succeeded, so a failure leaves later steps
            // undone and the components only partly configured.
            if (!_serviceProvider.ComponentService.RegisterCallback(_serviceProvider.EventService.ComponentEventSender))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "RegisterEventObserverForComponents failed!");
                return false;
            }

            if (!_serviceProvider.ComponentService.AssignAndDistributeComponentIds())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "AssignAndDistributeComponentIds failed!");
                return false;
            }

            if (!_serviceProvider.ComponentService.ConfigureComponentTimeouts())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ConfigureComponentTimeouts failed!");
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Starting only requires the backend manager; the service provider is not checked until a
        /// backend is joined or disowned.
        /// </summary>
        public bool StartService()
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return false;
            }

            // The running flag is only reported by IsServiceRunning; no method in this class
            // refuses to work while it is false.
            _vmxServiceRunning = true;

            return true;
        }

        public bool StopService()
        {
            _vmxServiceRunning = false;

            return true;
        }

        public bool IsServiceRunning()
        {
            return _vmxServiceRunning;
        }

        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
        }

        /// <summary>
        /// Will return true in case there is at least one backend installed.
        /// </summary>
        public bool HasInstalledBackends()
        {
            IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> backends = GetInstalledBackendCollection();
            // A failed lookup is reported as having no backends, so callers cannot tell an error
            // from an empty installation.
            if (!backends.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't analyse installed backend elements!");
                return false;
            }

            return backends.Value.Count > 0;
        }

        /// <summary>
        /// Will return true in case a backend has already been joined.
        /// </summary>
        public bool HasJoinedBackend()
        {
            return _backendJoined;
        }

        /// <summary>
        /// Teardown, Unload and Send the OwnershipRevoked
        /// </summary>
        public bool DisownBackend()
        {
            if (_serviceProvider == null || _serviceProvider.ComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component service!");
                return false;
            }

            // Teardown
            if (!_serviceProvider.ComponentService.TeardownComponents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't tear down components!");
                return false;
            }

            // Unload
            if (!_serviceProvider.ComponentService.Unload())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't unload components!");
                return false;
            }

            // The joined flag is cleared after unloading but before OwnershipRevoked is sent, so
            // handlers of that event already see no joined backend; a failed send still leaves the
            // flag cleared.
            _backendJoined = false;

            // Send blocking event "ownership revoked"
            if (!_serviceProvider.EventService.SendEventAndWaitForProcessing(VMxEventTypeEnum.OwnershipRevoked))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to signal components disowned!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Will return true in case the given backend version is installed.
        /// </summary>
        public bool HasInstalledBackend(IVMxVersionV1 version)
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return false;
            }

            IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> backends = _mwBackendManager.GetInstalledBackends();

            if (!backends.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't find any backend!");
                return false;
            }

            // A null version is passed straight to CompareTo; whether that matches depends on the
            // version type.
            return backends.Value.FirstOrDefault(c => c.Version.CompareTo(version) == 0) != null;
        }

        /// <summary>
        /// Will return a backend identity object which can be used for queries and is the basis for JoinBackend.
        /// </summary>
        public IVCResult<IVMxBackendIdentityV1> GetInstalledBackendVersion(string displayVersion)
        {
            if (displayVersion == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "given version is null!");
                // A default-constructed result is used as the failure value throughout this class.
                return new VCResult<IVMxBackendIdentityV1>();
            }

            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<IVMxBackendIdentityV1>();
            }

            return _mwBackendManager.GetInstalledBackendVersion(displayVersion);
        }

        /// <summary>
        /// Will return install information for all installed backends.
        /// </summary>
        public IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> GetInstalledBackendCollection()
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<ReadOnlyCollection<IVMxBackendIdentityV1>>();
            }

            return _mwBackendManager.GetInstalledBackends();
        }

        /// <summary>
        /// Will return identity information about the currently set/selected backend. Shall be handled as readonly by any client.
        /// </summary>
        public IVMxBackendIdentityV1 CurrentlySelectedBackendInfo { get; set; }

        /// <summary>
        /// Will return version information about the currently set/selected backend.
        /// </summary>
        public IVCResult<string> GetCurrentlySelectedBackendDisplayVersion()
        {
            // The property is read once into a local so the null check and the call use the same
            // value even if it is set in between.
            IVMxBackendIdentityV1 currentBackendInfo = CurrentlySelectedBackendInfo;
            if (currentBackendInfo == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No Backend selected!");
                // Returns null rather than a failed result, unlike the other getters; callers must
                // check for null before reading Succeeded.
                return null;
            }

            return GetBackendDisplayVersion(currentBackendInfo);
        }

        /// <summary>
        /// Will return the configuration file for the currently joined backend installation.
        /// </summary>
        public IVCResult<string> GetCurrentBackendConfigFile()
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<string>();
            }

            // The selected identity may be null if no backend was joined yet; it is passed to the
            // manager unchecked.
            return _mwBackendManager.GetMainConfigPath(CurrentlySelectedBackendInfo);
        }

        /// <summary>
        /// Will return the installation path for the currently joined backend installation.
        /// </summary>
        public IVCResult<string> GetCurrentBackendPath()
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<string>();
            }

            return _mwBackendManager.GetBackendInstallationPath(CurrentlySelectedBackendInfo);
        }

        /// <summary>
        /// Joins the given backend information. MW will internally access the appropriate installation path and load those components.
        /// In case components are successfully loaded, those will be configured and an event signaling a new backend will be sent
        /// such that availabe components can react accordingly.
        /// </summary>
        public bool JoinBackend(IVMxBackendIdentityV1 identity)
        {
            if (identity == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Backendinfo is null!");
                return false;
            }

            if (_serviceProvider == null || _serviceProvider.ComponentService == null || _serviceProvider.EventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access services!");
                return false;
            }

            // Installation is checked by version alone, using a version compare that must return
            // zero; other fields of the identity are not compared.
            if (!HasInstalledBackend(identity.Version))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "the backend is not installed!");
                return false;
            }

            // The backend manager is not null-checked here, because HasInstalledBackend already
            // returned false when it was null.
            IVCResult<string> backendPath = _mwBackendManager.GetBackendInstallationPath(identity);

            if (!backendPath.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Getting install path vor version failed!");
                return false;
            }

            // The identity is stored as the current selection before loading, so it stays set even
            // when loading, setup or the event fails and false is returned.
            CurrentlySelectedBackendInfo = identity;

            // The working directory is switched to the backend's installation path only for the
            // duration of loading, setup and the ownership event; it is restored when the block
            // exits, including on every early return.
            using (new VMxWorkingDirSwitcher(backendPath.Value))
            {
                // Load components
                if (!_serviceProvider.ComponentService.Load())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't load components!");
                    return false;
                }

                if (!SetupRegisteredComponents())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't setup components!");
                    return false;
                }

                // The joined flag is set before the OwnershipGranted event is sent, so
                // HasJoinedBackend reports true while components handle the event and also stays
                // true if sending the event fails.
                _backendJoined = true;

                // Send blocking event "ownership granted"
                if (!_serviceProvider.EventService.SendEventAndWaitForProcessing(VMxEventTypeEnum.OwnershipGranted))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to signal components joined!");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Retrieves the user facing backend version information.
        /// </summary>
        public IVCResult<string> GetBackendDisplayVersion(IVMxBackendIdentityV1 backendIdentity)
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<string>();
            }

            if (backendIdentity == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "invalid BackendIdentity!");
                return new VCResult<string>();
            }

            return _mwBackendManager.GetInstalledBackendDisplayVersion(backendIdentity);
        }

        /// <summary>
        /// Retrieves all user facing backend version information.
        /// </summary>
        public IVCResult<ReadOnlyCollection<string>> GetDisplayVersionsOfAllInstalledBackends()
        {
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<ReadOnlyCollection<string>>();
            }

            return _mwBackendManager.GetInstalledBackendsDisplayVersionStr();
        }

        /// <summary>
        /// Retrieves the path towards the template folder part of a certain version'ed backend installation.
        /// </summary>
        public IVCResult<string> GetBackendTemplatePath(string displayVersion)
        {
            IVCResult<string> failed = new VCResult<string>();

            // Empty strings are rejected here as well as null, whereas GetInstalledBackendVersion
            // only rejects null.
            if (string.IsNullOrEmpty(displayVersion))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid display version!");
                return failed;
            }

            IVCResult<IVMxBackendIdentityV1> backendIdentity = GetInstalledBackendVersion(displayVersion);

            if (!backendIdentity.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get backend identity");
                return failed;
            }

            // The manager was already checked inside GetInstalledBackendVersion, which would have
            // failed first if it were null.
            if (_mwBackendManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access backend manager!");
                return new VCResult<string>();
            }

            return _mwBackendManager.GetBackendTemplatePath(backendIdentity.Value);
        }

        /// <summary>
        /// Retrieves the user facing 3d model dir's from accessed "NCU.CardPath" entry.
        /// </summary>
        public IVCResult<string> GetMemoryCardDirectory()
        {
            if (_serviceProvider == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<string>();
            }

            // Only the service provider is null-checked; DataDictionaryAccessService is used
            // without a check.
            return _serviceProvider.DataDictionaryAccessService.GetString("NCU", "CardPath");
        }

        /// <summary>
        /// Checks a certain path in the user facing area whether a 3d machine model xml file is installed
        /// </summary>
        public bool HasMemoryCard3DModell()
        {
            IVCResult<string> result = GetMemoryCardDirectory();

            // A blank or whitespace path is treated like a failed read, so no file check is made
            // against a relative path.
            if (!result.Succeeded || string.IsNullOrWhiteSpace(result.Value))
            {
                // This failure is traced through SLBTracer, while all other traces in this class
                // use VMxBTracer.
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Reading memory card path failed");
                return false;
            }

            // The model file path is built by appending a fixed relative path to the card
            // directory, for example a card path "D:\card" gives
            // "D:\card\oem\sinumerik\3d\model\oa3d_machine_model.xml"; a trailing backslash on the
            // card path would produce a double separator.
            using (SUFileHelper vmccModel = new SUFileHelper(result.Value + @"\oem\sinumerik\3d\model\oa3d_machine_model.xml", false))
            {
                if (!vmccModel.Exists())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "No 3d info available!");
                    return false;
                }

                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "3d infos available!");
                return true;
            }
        }
    }
}
