namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Error codes of state operations (IVMxErrorInfoV1.ErrorCode).
    /// </summary>
    public enum VMxErrorCodes
    {
        E_OK = 0,
        OK = E_OK,
        None = E_OK,
        NOK = 1,
        E_INTERNAL_ERROR = 2,
        E_NO_ANSWER = 3,
        E_CLEAN_FAILED = 4,
        E_PROJECT_NOT_FOUND = 5,
        E_PROJECT_INVALID = 6,
        /// <summary>No installed backend matches the project's version.</summary>
        E_MISSING_BACKEND = 7,
        VMxErrorLicenseUnavailable = E_MISSING_BACKEND,
        /// <summary>Joining the matching backend failed.</summary>
        E_MISSING_SAF_COMPONENT = 8,
        E_START_MACHINE_FAILED = 9,
        E_SAVE_WORK_DATA_FAILED = 10,
        E_FILE_NO_FILESYSTEM_LINKS = 11,
        E_MOVE_SOURCE_TO_DEST_FAILED = 12,
        E_CLOSE_PROJECT_FAILED = 13,
        E_UNLOAD_COMPONENTS_FAILED = 14,
    }
}
