namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Types of the events that the event service carries. The numbers travel as uint through the
    /// native component callback and as text in the "VCEvent" perform command, so keep them stable.
    /// Names that callers use for the same moment are aliases of one value.
    /// </summary>
    public enum VMxEventTypeEnum
    {
        Unknown = 0,

        // Controller events, raised by components.
        ControllerModeChange = 1,
        NcuIsStarted = 2,
        NcuIsStopped = 3,
        NCUReboot = 4,
        NCKReboot = 5,
        ErrorOccurred = 6,
        SEND_ERROR_EVENT = ErrorOccurred,
        VCEventTypeSimuError = ErrorOccurred,
        /// <summary>LParam: component id, WParam: VMxComponentApiFunction.</summary>
        ErrorOccurredComponentApi = 7,
        ComponentApiError = ErrorOccurredComponentApi,
        ErrorOccurredLoadApplication = 8,
        /// <summary>LParam: process id.</summary>
        RegisterProcess = 9,
        ProcessCreated = RegisterProcess,
        /// <summary>LParam: process id.</summary>
        UnregisterProcess = 10,
        ProcessRemoved = UnregisterProcess,
        MachineParChangedAkn = 11,
        MachineParUnderChangedAkn = 12,
        MachineParChangedNewValues = 13,
        PLCLEDChangeEvent = 14,
        PLCStateNeedToBeModified = 15,
        VMXEVT_NCKCommunicationReady = 16,

        // Forwarded to the other components (VMxEventListener).
        ControllerAppReset = 23,
        PowerTransition = 29,
        PowerControl = 30,
        PreReadState = 32,
        LifeBeat = 44,
        Multimedia = 45,

        // Kept inside the middleware, never sent to WCF clients.
        Connected = 100,
        Disconnected = 101,
        ConnectionLost = 102,
        ShutdownRequest = 103,
        Alarm_Start = 104,
        Alarm_Stop = 105,
        Alarm_Update = 106,

        // Front end application.
        /// <summary>The front end has loaded; starts the licence check.</summary>
        MainApplicationLoad = 200,
        SEND_TRIGGER_ACTIVATE_EVENT = MainApplicationLoad,
        VCEventTypeSimuPIEStarted = MainApplicationLoad,
        MainApplicationLoaded = 201,
        MainApplicationClosing = 202,
        MainApplicationClosed = 203,
        VMxEventType_ShutdownApplication = MainApplicationClosed,
        Unlicensed = 204,
        UnLicensed = Unlicensed,
        VCEventTypeSimuLicenseFailure = Unlicensed,
        ExternalWindowEmbedded = 205,
        VCGuiCommand = 206,
        VCPageLoaded = 207,
        SimulationCreated = 208,
        SimulationRunning = 209,
        BuildSimulationStarted = 210,
        BuildSimulationFinished = 211,

        // Session and project.
        /// <summary>LParam: VMxStateChangeEnum.</summary>
        SEND_STATECHANGE_EVENT = 300,
        VMxStateChanged = SEND_STATECHANGE_EVENT,
        /// <summary>The backend is joined: its components are loaded and set up.</summary>
        OwnershipGranted = 301,
        ComponentsJoined = OwnershipGranted,
        ProcedureSetup = OwnershipGranted,
        VCEventTypeSingleStepAdvanced = OwnershipGranted,
        /// <summary>The backend's components are unloaded.</summary>
        OwnershipRevoked = 302,
        ComponentsDisowned = OwnershipRevoked,
        ProcedureTeardown = OwnershipRevoked,
        VCEventTypeStepMoveOut = OwnershipRevoked,
        ProjectOpeningStarted = 303,
        ProjectLoaded = ProjectOpeningStarted,
        ProjectClosingStarted = 304,
        PreviewProjectClosed = ProjectClosingStarted,
        ProjectClosingCompleted = 305,
        ProjectClosed = ProjectClosingCompleted,
        SEND_TRIGGER_LOADWORKDATA_EVENT = 306,
        PreviewProjectFileLoaded = SEND_TRIGGER_LOADWORKDATA_EVENT,
        SEND_TRIGGER_INIT_MACHINE_MEM_DATA_EVENT = 307,
        ProjectFileLoaded = SEND_TRIGGER_INIT_MACHINE_MEM_DATA_EVENT,
        ProjectSpecificMetricIsLoaded = SEND_TRIGGER_INIT_MACHINE_MEM_DATA_EVENT,
        SEND_SAVE_WORK_DATA_EVENT = 308,
        PreviewProjectFileSaved = SEND_SAVE_WORK_DATA_EVENT,
        SEND_SAVE_WORK_DATA_OK_EVENT = 309,
        ProjectFileSaved = SEND_SAVE_WORK_DATA_OK_EVENT,

        // Boot, shutdown and scheduling.
        SEND_BACKEND_BOOT_STARTED_EVENT = 400,
        MiddlewareBootStart = SEND_BACKEND_BOOT_STARTED_EVENT,
        SEND_BACKEND_BOOT_FINISHED_EVENT = 401,
        MiddlewareBootFinished = SEND_BACKEND_BOOT_FINISHED_EVENT,
        SEND_SHUTDOWN_STARTED_EVENT = 402,
        SEND_SHUTDOWN_FINISHED_EVENT = 403,
        MiddlewareShutdownFinished = SEND_SHUTDOWN_FINISHED_EVENT,
        VCEventTypeSimuStop = SEND_SHUTDOWN_FINISHED_EVENT,
        SchedulerStart = 404,
        SchedulingStart = SchedulerStart,
        SchedulerPauseStart = 405,
        SchedulingPaused = SchedulerPauseStart,
        SchedulerCycleStart = 406,
        SchedulingCycleStart = SchedulerCycleStart,
        SchedulingIsStarted = SchedulerCycleStart,
        /// <summary>One component has run in the current cycle.</summary>
        SchedulingComponentCycleDone = 407,
        VMxComponentCycleDone = SchedulingComponentCycleDone,
        VMXEVT_POST_COMPONENT_RUN = SchedulingComponentCycleDone,
        SchedulerCycleFinished = 408,
        SchedulingCycleDone = SchedulerCycleFinished,
        FlowSchedulingIsDone = SchedulerCycleFinished,
        VCEventTypeOccuredEventsToInformOA = SchedulerCycleFinished,
        Scheduling_Stop = 409,
        SchedulingStopRequested = Scheduling_Stop,
        SchedulerStop = 410,
        SchedulingStop = SchedulerStop,
        VCEventTypeSimuPIEStopped = SchedulerStop,

        // OA sessions; LParam: session id.
        NotifyClientConnect = 500,
        OAClientConnected = NotifyClientConnect,
        NotifyClientDisconnect = 501,
        PreviewOAClientDisconnect = NotifyClientDisconnect,
        VCEventTypeOAClientLeft = NotifyClientDisconnect,
        NotifyJoblistRegistration = 502,
        JoblistRegistered = NotifyJoblistRegistration,
        VCEventTypeOAClientJoined = NotifyJoblistRegistration,
        OADataDictionaryChange = 503,
        PreviewOADataDictionaryChange = 504,

        // Simulation states of the OA communication that the middleware does not send itself.
        VCEventTypeSimuLoading = 510,
        VCEventTypeSimuLoaded = 511,
        VCEventTypeSimuStartProgress = 512,
        VCEventTypeSimuStarted = 513,
        VCEventTypeSimuCancelRequest = 514,
        VCEventTypeSimuStopProgress = 515,
        VCEventTypeSimuUnloading = 516,
        VCEventTypeSimuAsyncTest = 517,
        VCEventTypeSimuAsyncTestEnded = 518,

        // Performance measurement.
        NcuModelIsLoaded = 600,
        CncModelIsLoaded = 601,
        CurrentProjectIsChanged = 602,
        PaceResumeHasFailed = 603,
        FastSchedulerMessageIsReceived = 604,
        HealthMonitorParameterIsChanged = 605,

        // Delivered synchronously (VMxEventService.IsSynchronalEvent).
        StartSetFaultMemory = 700,
        ResetFaultMemory = 701,
        SetPI_PO_Disable = 702,
        SimulationModeChanged = 703,
        SaoVerboseOutputChanged = 704,
        LicenseCheckResult = 705,
        DeviceSimulationInfo = 706,
        QmChanged = 707,
        QmFileChanged = 708,
        QmAgreementStatusChanged = 709,
        EcmChanged = 710,
        KeyStateChanged = 711,
        OnlinePropertyChanged = 712,
        LicenseCheckOnOff = 713,
        SinumikServiceStatus = 714,
        BackgroundTaskProcessingFinished = 715,
        LicenseExpired = 716,
        LicenseAlmostExpired = 717,
        LicenseServerComm = 718,
        LicenseRenewed = 719,
        LicenseServerTempValid = 720,
        LicenseServerValid = 721,
        LicenseInvalid = 722,
        StartDownload = 723,
        CancelExport = 724,
        IsdpSettings = 725,
        OEMPropertyChanged = 726,
        OMSStateChanged = 727,
    }
}
