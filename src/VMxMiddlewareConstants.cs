/*
 * Shared constants and enums for the middleware: message prefixes for license errors, command name
 * strings, component API function codes, component timing property codes, license feature names,
 * scheduler states and one native import. The enums give every member an explicit int value.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Each prefix ends in a space and is meant to have an error text or code appended, as in
    /// CONNECT_ERROR + message.
    /// </summary>
    internal static class LicenseHandlerConstants
    {
        public const string CONNECT_ERROR = "Connection failed with the following error: ";
        public const string PRESENCE_ERROR = "Module presence could not be verified, the error message is: ";
        public const string CHECKOUT_ERROR = "Couldn't check out the license module, the error message is: ";
        public const string CHECKIN_ERROR = "Couldn't check in the license module, the error message is: ";
        public const string DISCONNECT_ERROR = "Disconnect failed with the following error: ";
        public const string LICENSE_INFO_ERROR = "Failed to ask license info with the following error: ";
        public const string PRODUCT_INFO_ERROR = "Setting product info failed with the following error: ";
        public const string GENERAL_ERROR = "Can't perform the action because an error happened. Error code: ";
    }

    /// <summary>
    /// Several string values differ from their field names, for example VMxEventCommand is
    /// "VCEvent" and NcuResetShmSectionCommand is "ResetShmSection", so search by value when
    /// tracing a command.
    /// </summary>
    internal static class MWPerformCommandDefinitions
    {
        /// <summary>
        /// Command WriteNumericDataCommand
        /// </summary>
        public const string WriteNumericDataCommand = "WriteNumericData";
        /// <summary>
        /// Command NcuResetShmSectionCommand
        /// </summary>
        public const string NcuResetShmSectionCommand = "ResetShmSection";
        /// <summary>
        /// Command ReadNumericDataCommand
        /// </summary>
        public const string ReadNumericDataCommand = "ReadNumericData";
        /// <summary>
        /// Command UnregisterJobListCommand.
        /// </summary>
        public const string UnregisterJobListCommand = "UnregisterJobList";
        /// <summary>
        /// Command SetParentWndCommand.
        /// </summary>
        public const string SetParentWndCommand = "SetParentWnd";
        /// <summary>
        /// Command AddCatalogEntryCommand.
        /// </summary>
        public const string AddCatalogEntryCommand = "AddCatalogEntry";
        /// <summary>
        /// Command RegisterJobListCommand.
        /// </summary>
        public const string RegisterJobListCommand = "RegisterJobList";
        /// <summary>
        /// Command SetTimeoutCommand.
        /// </summary>
        public const string SetTimeoutCommand = "SetTimeout";
        /// <summary>
        /// Command VMxEventCommand.
        /// </summary>
        public const string VMxEventCommand = "VCEvent";

        /// <summary>
        /// Command VMxRegisterForeignPIDCommand.
        /// </summary>
        public const string VMxRegisterForeignPIDCommand = "RegisterForeignProcessID";
        
        /// <summary>
        /// Command RegisterForToolDataChangeCommand.
        /// </summary>
        public const string RegisterForToolDataChangeCommand = "RegisterForToolDataChange";
        
        /// <summary>
        /// Command UnregisterFromToolDataChangeCommand.
        /// </summary>
        public const string UnregisterFromToolDataChangeCommand = "UnregisterFromToolDataChange";

        /// <summary>
        /// Command UploadToolDataCommand.
        /// </summary>
        public const string UploadToolDataCommand = "UploadToolData";
    }
    
    /// <summary>
    /// Explicit codes start with Unknown = 0, so default(VMxComponentApiFunction) is Unknown.
    /// Because each value is assigned, reordering the members does not change their numbers.
    /// </summary>
    public enum VMxComponentApiFunction : int
    {
        Unknown = 0,
        Setup = 1,
        Execute = 2,
        Start = 3,
        Boot = 4,
        Stop = 5,
        Shutdown = 6,
        RegisterCallback = 7,
        PerformCommand = 8,
        Load = 9,
        Save = 10,
        Teardown = 11,
    }

    internal static class VMxComponentDefinitions
    {
        public const int MaxTimeToWaitForAComponentProcess = 5000;
        public const string HMIEmbeddingHostWindowTitle = "Siemens.Automation.Sinumerik.One.VMx.Open.HMI";
    }

    /// <summary>
    /// Numbered from 0 with no Unknown member, so the default value of this enum is MinCycle.
    /// </summary>
    public enum VMxComponentPropertyEnum : int
    {
        MinCycle = 0,
        MaxCycle = 1,
        BootTime = 2,
        ShutdownTime = 3,
        AverageTime = 4,
        Counter = 5
    }

    /// <summary>
    /// License feature names in two families, cmvm and rmvm, each with an application name and
    /// feature names formed from the family prefix plus an underscore suffix. CMVM_SIMIT_Connector
    /// has no rmvm counterpart.
    /// </summary>
    internal static class VMxFlexLmLicenseDefinition
    {
        public const string AppNameCMVM = "cmvm";
        public const string AppNameRMVM = "rmvm";
        public const string CMVM_Operate = "cmvm_operate";
        public const string RMVM_Operate = "rmvm_operate";
        public const string CMVM_Open = "cmvm_open";
        public const string RMVM_Open = "rmvm_open";
        public const string CMVM_SIMIT_Connector = "cmvm_simit_connector";
        public const string CMVM_3D = "cmvm_3d";
        public const string RMVM_3D = "rmvm_3d";
    }

    public static class VMxS7DOSAPIWrapper
    {
        /// <summary>
        /// The native export is resolved on first call. If s7onlinx.dll cannot be loaded, the call
        /// throws DllNotFoundException, and a missing export throws EntryPointNotFoundException.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("s7onlinx.dll")]
        public static extern int OnlDll_IsSimulationOn();
    }
    
    /// <summary>
    /// The default value is Unknown, with Pause, Run, Stopped and Shutdown following as 1 to 4.
    /// </summary>
    public enum VMxSchedulerState : int
    {
        Unknown = 0,
        Pause = 1,
        Run = 2,
        Stopped = 3,
        Shutdown = 4
    }
}
