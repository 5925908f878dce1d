using System;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.OA;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Implementation of service provider interface
    /// Provides instances of available services 
    /// </summary>
    public class MWServiceProvider: IMWServiceProvider, IDisposable
    {
        private VMxEventService _eventService;
        private VMxBackendServiceProvider _backendServiceProvider;
        private Siemens.VirtualPlatform.Middleware.Tools.VMxSampleDataManager _sampleDataManager;
        private MWStateOperationManager _stateOperationManager;
        private VMxOACommService _oaCommService;

        private readonly VMxErrorService _errorService;
        private readonly VMxBackendService _backendService;
        private readonly VMxProjectService _projectService;
        private readonly VMxLicenseService _licenseService;
        private readonly VMxVersionService _versionService;
        private readonly VMxComponentService _componentService;
        private readonly VMxProcedureService _procedureService;
        private VMxRealtimeEventService _realtimeEventService;
        private readonly MWViewletHostingService _viewletHostingService;
        private readonly VMxNCUPerformanceService _ncuPerformanceService;
        private readonly VMxComponentProcessService _componentProcessService;
        private VMxOADataDictionaryAccessService _dataDictionaryAccessService;
        private readonly VMxApplicationSettingsService _applicationSettingsService;
        private readonly Domain.MWHMISettingService _hmiSettingService;

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="shutDownAction">action to be called during shut down of the backend</param>
        /// <param name="anotherAppHelper">another app helper to be used by the middleware</param>
        /// <param name="mwStartInfo">middleware start info (Parameter defining startup mode)</param>
        public MWServiceProvider(Action shutDownAction, IMWAnotherAppHelper anotherAppHelper, MWStartInfo mwStartInfo)
        {
            // The backend service provider is created first because the state operation manager
            // and the procedure service take it as a constructor argument.
            _backendServiceProvider = new VMxBackendServiceProvider(this);

            // The license service depends only on the start info, so it can be built before any
            // other service.
            _licenseService = new VMxLicenseService(mwStartInfo);

            _eventService = new VMxEventService(this);
            // The data dictionary access service needs the event service instance, so the event
            // service must be created on the line before it.
            _dataDictionaryAccessService = new VMxOADataDictionaryAccessService(_eventService);
            _versionService = new VMxVersionService();
            _backendService = new VMxBackendService(this);
            _projectService = new VMxProjectService(this);
            _ncuPerformanceService = new VMxNCUPerformanceService(this);
            // The component process service gets its own persistent data service instance; the
            // start mode and the app helper are passed through unchanged.
            _componentProcessService = new VMxComponentProcessService(new VMxPersistentDataService(), 
                                                                        mwStartInfo.Mode,
                                                                        anotherAppHelper);
            // The state operation manager takes the shut down action, so the backend shut down is
            // routed through this object.
            _stateOperationManager = new MWStateOperationManager(this, _backendServiceProvider,
                                                                    shutDownAction, 
                                                                    anotherAppHelper,
                                                                    mwStartInfo.Mode);

            _oaCommService = new VMxOACommService(this);
            _sampleDataManager = new Siemens.VirtualPlatform.Middleware.Tools.VMxSampleDataManager();

            // The component service must exist before the error service and the procedure service,
            // which are built from it.
            _componentService = new VMxComponentService(_eventService, _backendService, this);
            _errorService = new VMxErrorService(this); // service needs _componentService
            _procedureService = new VMxProcedureService(_componentService, _backendService, _backendServiceProvider,
                                                        _stateOperationManager, _oaCommService, _ncuPerformanceService, _eventService);

            // The realtime event service is built after the component service because it takes
            // that instance.
            _realtimeEventService = new VMxRealtimeEventService(_backendServiceProvider, _componentService);
            _viewletHostingService = new MWViewletHostingService(this);

            _applicationSettingsService = new VMxApplicationSettingsService();
            _hmiSettingService = new Domain.MWHMISettingService(this);

            // The services that listen for events are registered here, so StartServices runs after
            // all events are registered. The OA communication service comes first because it
            // builds the OA station that the application load of the state controller writes to.
            _eventService.RegisterForEvents(_oaCommService.OnVCEvent);
            _eventService.RegisterForEvents(_stateOperationManager.StateController.OnVCEvent);
            _eventService.RegisterForEvents(_projectService.OnVCEvent);
            _eventService.RegisterForEvents(_backendServiceProvider.OnVCEvent);
            _eventService.RegisterForEvents(_errorService.OnVCEvent);
            _eventService.RegisterForEvents(_licenseService.OnVCEvent);
            _eventService.RegisterForEvents(_ncuPerformanceService.OnVCEvent);
            _eventService.RegisterForEvents(_componentProcessService.OnVCEvent);
            _eventService.RegisterForEvents(_realtimeEventService.OnVCEvent);
            _eventService.RegisterForEvents(_procedureService.OnVCEvent);
        }

        /// <summary>
        /// Getter for the Command service instance
        /// </summary>
        public IVMxOACommandServiceV1 OACommandService
        {
            // Returns null while the communication service is null, for example after Dispose has
            // run.
            get { return _oaCommService?.OACommandService; }
        }

        /// <summary>
        /// Getter for the OA Catalog Info service instance
        /// </summary>
        public IMWOACatalogInfoService OACatalogInfoService
        {
            get { return _dataDictionaryAccessService; }
        }

        /// <summary>
        /// Getter for the backend service instance
        /// </summary>
        public IMWBackendService BackendService
        {
            get { return _backendService; }
        }   

        /// <summary>
        /// Getter for the Session State Controller instance
        /// </summary>
        public IMWSessionStateController SessionStateController
        {
            // This getter dereferences the state operation manager without a null check, so it
            // throws once Dispose has cleared that field.
            get { return _stateOperationManager.StateController; }
        }   

        /// <summary>
        /// Getter for the OA communication service instance
        /// </summary>
        public IMWOACommService OACommService
        {
            get { return _oaCommService; }
        }

        /// <summary>
        /// Getter for the component service instance
        /// </summary>
        public IMWComponentService ComponentService
        {
            get { return _componentService; }
        }

        /// <summary>
        /// Getter for the error service instance
        /// </summary>
        public IMWErrorService ErrorService
        {
            get { return _errorService; }
        }

        /// <summary>
        /// Getter for the event service instance
        /// </summary>
        public IMWEventService EventService
        {
            get { return _eventService; }
        }

        /// <summary>
        /// Getter for the NCU performance service instance
        /// </summary>
        public IMWNCUPerformanceService NCUPerformanceService
        {
            get { return _ncuPerformanceService; }
        }

        /// <summary>
        /// Getter for the procedure service instance
        /// </summary>
        public IMWProcedureService ProcedureService
        {
            get { return _procedureService; }
        }

        /// <summary>
        /// Getter for the project service instance
        /// </summary>
        public IMWProjectService ProjectService
        {
            get { return _projectService; }
        }

        /// <summary>
        /// Getter for the component process service
        /// </summary>
        public IMWComponentProcessService ComponentProcessService
        {
            get { return _componentProcessService; }
        }

        /// <summary>
        /// Getter for the DataDictionaryAccess service 
        /// </summary>
        public IMWOADataDictionaryAccessService DataDictionaryAccessService
        {
            get { return _dataDictionaryAccessService; }
        }

        /// <summary>
        /// Getter for the BackendServiceProvider service
        /// </summary>
        public IMWBackendServiceProvider BackendServiceProvider
        {
            get { return _backendServiceProvider; }
        }

        /// <summary>        
        /// Getter for the LicenseService service
        /// </summary>
        public IMWLicenseService LicenseService
        {
            get { return _licenseService; }
        }

        /// <summary>
        /// state operation manager service
        /// </summary>
        public IMWStateOperationManager StateOperationManager
        {
            get { return _stateOperationManager; }
        }

        /// <summary>
        /// version service
        /// </summary>
        public IVMxVersionServiceV1 VersionService
        {
            get { return _versionService; }
        }

        /// <summary>
        /// meas values service
        /// </summary>
        public IVMxRealtimeEventServiceV1 RealtimeEventService
        {
            get { return _realtimeEventService; }
        }

        /// <summary>
        /// spl values service
        /// </summary>
        public IMWSampleDataChanged SampleDataChangedCallback
        {
            get { return _sampleDataManager; }
        }

        /// <summary>
        /// SampleDataManager service
        /// </summary>
        public IMWSampleDataManager SampleDataManager
        {
            get { return _sampleDataManager; }
        }

        /// <summary>
        /// Provider for viewlet hosting service
        /// </summary>
        public IMWViewletHostingService ViewletHostingService
        {
            get { return _viewletHostingService; }
        }

        /// <summary>
        /// Provider for app settings service.
        /// </summary>
        public IVMxApplicationSettingsServiceV1 ApplicationSettingsService
        {
            get { return _applicationSettingsService; }
        }

        /// <summary>
        /// Provider for HMI setting service
        /// </summary>
        public IMWHMISettingService HMISettingService
        {
            get { return _hmiSettingService; }
        }

        /// <summary>
        /// Start services (events, etc.)
        /// This can be called after register all events
        /// </summary>
        public bool StartServices()
        {
            // Only the four services that are started or used here are checked; the readonly
            // fields cannot become null after construction.
            if ((_eventService == null) || (_projectService == null) || (_backendService == null) ||
                 (_oaCommService == null))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return false;
            }

            // Start order is event service, then backend service, then communication service. The
            // first failure returns false and leaves the services already started still running.
            if (!_eventService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartService failed!");
                return false;
            }

            if (!_backendService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartService failed!");
                return false;
            }

            if (!_oaCommService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartService failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stop services
        /// </summary>
        public bool StopServices()
        {
            // Stop order is the reverse of start for the communication and event services. The
            // backend service is not stopped here.
            if ((_oaCommService == null) || (_eventService == null))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access services!");
                return false;
            }

            // If the communication service fails to stop, the event service is left running.
            if (!_oaCommService.StopService())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't stop oa communication service!");
                return false;
            }

            if (!_eventService.StopService())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't stop event service!");
                return false;
            }

            return true;
        }
        #region IDisposable Members
        
        /// <summary>
        /// Public dispose method (framework member)
        /// </summary>
        public void Dispose()
        {
            // Dispose API object properly.
            Dispose(true);
        }

        /// <summary>
        /// Real dispose (including framework member)
        /// </summary>
        /// <param name="disposing"></param>
        /// The Disposing parameter specifies whether the Dispose operation is explicitly called. 
        /// This parameter is true if the method is called directly (i.e., the code in the body of the method is to be executed).
        /// The Dispose operation was explicitly called; any managed or unmanaged resources encapsulated by the instance 
        /// should be disposed.
        ///
        /// This parameter is false if the method is called by the finalizer. In this case, because the finalizer thread must 
        /// remain as fast as possible, only unmanaged resources encapsulated by the instance will be disposed.
        /// The instance is being finalized; only unmanaged resources encapsulated by the instance should be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path releases anything. There is no finalizer, so the false path
            // does nothing.
            if (disposing)
            {
                // Each field is set to null after disposal, so a second Dispose call skips it;
                // StartServices and StopServices then return false.
                if (_eventService != null)
                {
                    _eventService.Dispose();
                    _eventService = null;
                }

                if (_backendServiceProvider != null)
                {
                    _backendServiceProvider.Dispose();
                    _backendServiceProvider = null;
                }

                if (_sampleDataManager != null)
                {
                    _sampleDataManager.Dispose();
                    _sampleDataManager = null;
                }

                if (_stateOperationManager != null)
                {
                    _stateOperationManager.Dispose();
                    _stateOperationManager = null;
                }

                if (_dataDictionaryAccessService != null)
                {
                    _dataDictionaryAccessService.Dispose();
                    _dataDictionaryAccessService = null;
                }

                if (_realtimeEventService != null)
                {
                    _realtimeEventService.Dispose();
                    _realtimeEventService = null;
                }

                if (_oaCommService != null)
                {
                    _oaCommService.Dispose();
                    _oaCommService = null;
                }
            }
        }
        #endregion
    }
}
