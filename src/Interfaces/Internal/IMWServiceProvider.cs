namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Composition root of the middleware: hands out the service instances to each other.
    /// </summary>
    public interface IMWServiceProvider
    {
        /// <summary>
        /// OA catalog info service (the data dictionary access service).
        /// </summary>
        IMWOACatalogInfoService OACatalogInfoService { get; }

        /// <summary>
        /// Backend service.
        /// </summary>
        IMWBackendService BackendService { get; }

        /// <summary>
        /// Session state controller of the state operation manager.
        /// </summary>
        IMWSessionStateController SessionStateController { get; }

        /// <summary>
        /// OA communication service.
        /// </summary>
        IMWOACommService OACommService { get; }

        /// <summary>
        /// Component service.
        /// </summary>
        IMWComponentService ComponentService { get; }

        /// <summary>
        /// Error service.
        /// </summary>
        IMWErrorService ErrorService { get; }

        /// <summary>
        /// Event service.
        /// </summary>
        IMWEventService EventService { get; }

        /// <summary>
        /// NCU performance service.
        /// </summary>
        IMWNCUPerformanceService NCUPerformanceService { get; }

        /// <summary>
        /// Procedure service.
        /// </summary>
        IMWProcedureService ProcedureService { get; }

        /// <summary>
        /// Project service.
        /// </summary>
        IMWProjectService ProjectService { get; }

        /// <summary>
        /// Component process service.
        /// </summary>
        IMWComponentProcessService ComponentProcessService { get; }

        /// <summary>
        /// OA data dictionary access service.
        /// </summary>
        IMWOADataDictionaryAccessService DataDictionaryAccessService { get; }

        /// <summary>
        /// Provider of the backend bound services (scheduling, work data, tool data).
        /// </summary>
        IMWBackendServiceProvider BackendServiceProvider { get; }

        /// <summary>
        /// License service.
        /// </summary>
        IMWLicenseService LicenseService { get; }

        /// <summary>
        /// State operation manager.
        /// </summary>
        IMWStateOperationManager StateOperationManager { get; }

        /// <summary>
        /// Receiver of changed sample data (monitoring).
        /// </summary>
        IMWSampleDataChanged SampleDataChangedCallback { get; }

        /// <summary>
        /// Sample data manager (monitoring).
        /// </summary>
        IMWSampleDataManager SampleDataManager { get; }

        /// <summary>
        /// Viewlet hosting service.
        /// </summary>
        IMWViewletHostingService ViewletHostingService { get; }
    }
}
