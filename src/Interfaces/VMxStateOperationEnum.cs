namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Operations that MWStateOperationManager runs on the session state machine. The other names
    /// that callers use for the same operations are aliases.
    /// </summary>
    public enum VMxStateOperationEnum
    {
        invalidEmpty = 0,
        Create = 1,
        /// <summary>Opens the project file given as parameter.</summary>
        Open = 2,
        VMxStateOperationLoadSession = Open,
        Save = 3,
        VMxStateOperationSaveSession = Save,
        /// <summary>Closes the open project.</summary>
        Close = 4,
        VMxStateOperationCloseSession = Close,
        VC_StateOperation_Off = Close,
        /// <summary>Runs the procedure named by the parameter.</summary>
        Reset = 5,
        NcuStart = Reset,
        ExecuteProcedure = Reset,
        TurnOn = 6,
        TurnOff = 7,
        NcuStop = TurnOff,
        VC_StateOperation_Stop = TurnOff,
        /// <summary>Parameter: a VMxSchedulingVelocityEnum.</summary>
        SetSchedulerVelocity = 8,
        VC_StateOperation_Start = SetSchedulerVelocity,
        /// <summary>Copies the template to the file given as parameter and opens it.</summary>
        PrepareNewFile = 9,
        /// <summary>Shuts the middleware down once no project is open.</summary>
        Close_V130 = 10,
    }
}
