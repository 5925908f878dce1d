using System;

namespace Siemens.VirtualPlatform.Middleware
{
    /************************************************************************************//**
    * @brief Information about valid OA commands
    * @ingroup middleware-components-VMxMiddleware-OA
    ***************************************************************************************/
    public class VMxOACommandDefinitions
    {
        #region VMxOA Commands

        /// <summary>Continue last MC started with VC_OA_STARTSIMULATION</summary>
        public const string ContinueSimulationCommandName = "VC_OA_CONTINUESIMULATION";
        /// <summary>Command name for Get Simulation Speed</summary>
        public const string GetSimulationSpeedCommandName = "VC_OA_GETSIMULATIONSPEED";
        /// <summary>Register for events within a simulation</summary>
        public const string RegisterForEventsCommandName = "VC_OA_REGISTERFOREVENTS";
        /// <summary>Write numeric value</summary>
        public const string WriteNumericValueCommandName = "VC_OA_WRITENUMERICVALUE";
        /// <summary>Gets the NC dictionary information</summary>
        public const string GetDictionaryInfoCommandName = "VC_OA_GETDICTIONARYINFO";
        /// <summary>Command name for Unregister Events</summary>
        public const string UnregisterEventsCommandName = "VC_OA_UNREGISTEREVENTS";
        /// <summary>Command name for read numeric value</summary>
        public const string ReadNumericValueCommandName = "VC_OA_READNUMERICVALUE";
        /// <summary>Command for setting the simulation speed</summary>
        public const string SetSimulationSpeedCommandName = "VC_OA_SET_SIM_SPEED";
        /// <summary>Command name for Close Application</summary>
        public const string StopApplicationCommandName = "VC_OA_STOPAPPLICATION";
        /// <summary>Command name for Get Dictionary ID</summary>
        public const string GetDictionaryIdCommandName = "VC_OA_GETDICTIONARYID";
        /// <summary>Register a job list name</summary>
        public const string RegisterJoblistCommandName = "VC_OA_REGISTERJOBLIST";
        /// <summary>Command name for Wait For Events</summary>
        public const string WaitForEventsCommandName = "VC_OA_WAITFOREVENTS";
        /// <summary>Command name for Close Project</summary>
        public const string CloseProjectCommandName = "VC_OA_CLOSEPROJECT";
        /// <summary>Command name for Create Project</summary>
        public const string CreateProjectCommandName = "VC_OA_CREATEPROJECT";
        /// <summary>Command for starting a OA session</summary>
        public const string StartSessionCommandName = "VC_OA_STARTSESSION";
        /// <summary>Command name for Open Project</summary>
        public const string OpenProjectCommandName = "VC_OA_OPENPROJECT";
        /// <summary>Command name for Save Project</summary>
        public const string SaveProjectCommandName = "VC_OA_SAVEPROJECT";
        /// <summary>Command for closing a OA session</summary>
        public const string EndSessionCommandName = "VC_OA_ENDSESSION";
        /// <summary>Command name for Shutdown</summary>
        public const string ShutdownCommandName = "VC_OA_SHUTDOWN";
        /// <summary>Command name for Reset</summary>
        public const string ResetCommandName = "VC_OA_RESET";
        /// <summary>Command name for Boot</summary>
        public const string BootCommandName = "VC_OA_BOOT";

        #endregion

        #region VMxOA Command Parameters

        /// <summary>Command parameter for CNCSW version check</summary>
        public const string ParamCncSwVersionName = "VC_OA_CMD_PARAM_CNCSW_VERSION";
        /// <summary>Command parameter for a JobListName</summary>
        public const string ParamJobListName = "VC_OA_CMD_PARAM_JOBLIST_NAME";
        /// <summary>Command parameter for a catalog name</summary>
        public const string ParamCatalogName = "VC_OA_CMD_PARAM_CATALOGNAME";
        /// <summary>Command parameter for simulation speed</summary>
        public const string ParamSimSpeedName = "VC_OA_CMD_PARAM_SIM_SPEED";
        /// <summary>Command parameter for event list</summary>
        public const string ParamEventList = "VC_OA_CMD_PARAM_EVENT_LIST";
        /// <summary>Command parameter for a VCP path</summary>
        public const string ParamVCPPathName = "VC_OA_CMD_PARAM_VCP_PATH";
        /// <summary>Command parameter for session id</summary>
        public const string ParamSessionId = "VC_OA_CMD_PARAM_SESSIONID";
        /// <summary>Command parameter for an entry name</summary>
        public const string ParamEntryName = "VC_OA_CMD_PARAM_ENTRYNAME";
        /// <summary>Command parameter for OA version</summary>
        public const string ParamVersion = "VC_OA_CMD_PARAM_VERSION";
        /// <summary>Command parameter for an entry value</summary>
        public const string ParamValue = "VC_OA_CMD_PARAM_VALUE";
        /// <summary>Command parameter for an entry type</summary>
        public const string ParamType = "VC_OA_CMD_PARAM_TYPE";

        #endregion

        /// <summary>Type definition for a uint64 array</summary>
        public const string ParamTypeUInt64Array = "uint64array";
        /// <summary>Type definition for a boolean</summary>
        public const string ParamTypeBool = "bool";
        /// <summary>Type definition for a string</summary>
        public const string ParamTypeString = "string";
        /// <summary>Type definition for a 32 bit unsigned int</summary>
        public const string ParamTypeUInt32 = "uint32";
        /// <summary>Type definition for a 64 bit signed int</summary>
        public const string ParamTypeInt64 = "int64";
        /// <summary>Command parameter for the return value</summary>
        public const string ParamResultValueSuccess = "VC_CMD_RET_SUCCESS";
        /// <summary>Command parameter for the return value</summary>
        public const string ParamResultValueFail = "VC_CMD_RET_FAIL";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsWindowEmbeddingWarning = "VC_CMD_RETDETAILS_WINDOW_EMBEDDING_WARNING";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsInsufficientAccess = "VC_CMD_RETDETAILS_INSUFFICIENT_ACCESS_RIGTHS";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsFileCreationFailed = "VC_CMD_RETDETAILS_FILE_CREATION_FAILED";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsCNCSoftwareUnavailable = "VC_CMD_RETDETAILS_CNCSW_UNAVAILABLE";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsIncompatibleVersion = "VC_CMD_RETDETAILS_INCOMPATIBLE_VERSION";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsAlreadyRegistered = "VC_CMD_RETDETAILS_ALREADY_REGISTERED";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsUnknownDictElement = "VC_CMD_RETDETAILS_UNKNOWN_ELEMENT";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsParameterInvalid = "VC_CMD_RETDETAILS_PARAMETER_INVALID";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsS7DOSSimulationActive = "VC_CMD_S7DOSSIMULATION_ACTIVE";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsFileProtected = "VC_CMD_RETDETAILS_FILE_WRITEPROTECTED";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsSimNotAvailable = "VC_CMD_RETDETAILS_SIM_NOT_AVAILABLE";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsSimSpeedInvalid = "VC_CMD_RETDETAILS_SIM_SPEED_INVALID";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsSimInterrupted = "VC_CMD_RETDETAILS_SIM_INTERRUPTED";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsSimNotRunning = "VC_CMD_RETDETAILS_SIM_NOT_RUNNING";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsNoProjectOpen = "VC_CMD_RETDETAILS_NO_PROJECT_OPEN";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsInternalError = "VC_CMD_RETDETAILS_INTERNAL_ERROR";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsFileNotFound = "VC_CMD_RETDETAILS_FILE_NOT_FOUND";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsUnknownEvent = "VC_CMD_RETDETAILS_UNKNOWN_EVENT";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsFileInvalid = "VC_CMD_RETDETAILS_FILE_INVALID";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsProjectOpen = "VC_CMD_RETDETAILS_PROJECT_OPEN";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsNoEventMask = "VC_CMD_RETDETAILS_NO_EVENTMASK";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsNotStarted = "VC_CMD_RETDETAILS_NOT_STARTED";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsSimRunning = "VC_CMD_RETDETAILS_SIM_RUNNING";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsNoLicense = "VC_CMD_RETDETAILS_NO_LICENSE";
        /// <summary>Command parameter for the return details</summary>
        public const string ParamResultDetailsNoEvents = "VC_CMD_RETDETAILS_NO_EVENTS";
        /// <summary>Command parameter for an return entry name</summary>
        public const string ParamReturnEntryName = "VC_CMD_PARAM_RETURN_ENTRYNAME";
        /// <summary>Command parameter for session id</summary>
        public const string ParamReturnSessionId = "VC_CMD_PARAM_RETURN_SESSIONID";
        /// <summary>Command parameter for return details</summary>
        public const string ParamReturnDetails = "VC_CMD_PARAM_RETURN_DETAILS";
        /// <summary>Command parameter for a shared memory name</summary>
        public const string ParamReturnShmName = "VC_CMD_PARAM_RETURN_SHMNAME";
        /// <summary>Command parameter for a version</summary>
        public const string ParamReturnVersion = "VC_CMD_PARAM_RETURN_VERSION";
        /// <summary>Command parameter for a result value</summary>
        public const string ParamReturnResult = "VC_CMD_PARAM_RETURN_RESULT";
        /// <summary>Command parameter for an offset</summary>
        public const string ParamReturnOffset = "VC_CMD_PARAM_RETURN_OFFSET";
        /// <summary>Command parameter for a source</summary>
        public const string ParamReturnSource = "VC_CMD_PARAM_RETURN_SOURCE";
        /// <summary>Command parameter for the access rights</summary>
        public const string ParamReturnAccess = "VC_CMD_PARAM_RETURN_ACCESS";
        /// <summary>Command parameter for a value</summary>
        public const string ParamReturnValue = "VC_CMD_PARAM_RETURN_VALUE";
        /// <summary>Command parameter for a type</summary>
        public const string ParamReturnType = "VC_CMD_PARAM_RETURN_TYPE";
        /// <summary>Command parameter for an ID</summary>
        public const string ParamReturnID = "VC_CMD_PARAM_RETURN_ID";
        /// <summary>Command parameter for client version altert</summary>
        public const string ParamReturnWarningClientVersionOlder = "VC_CMD_PARAM_RETURN_WARNING_CLIENTVERSION_OLDER";
        /// <summary>Command parameter for middleware version alert</summary>
        public const string ParamReturnWarningMiddlewareVersionOlder = "VC_CMD_PARAM_RETURN_WARNING_MIDDLEWAREVERSION_OLDER";

        /// <summary>Command parameter for max speed</summary>
        public const UInt32 ParamValueMaxSimSpeed = 0xFFFFFFFF;
        /// <summary>Command parameter for the default speed value in percent</summary>
        public const UInt32 ParamValueRealSimSpeed = 100;
    }
}
