namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Life-cycle status of a component.
    /// </summary>
    public enum VMxComponentStatusEnum
    {
        /// <summary>Not booted, or shut down.</summary>
        Shut = 0,
        E_STOPPED = Shut,
        Booting = 1,
        Booted = 2,
        /// <summary>Shutting down.</summary>
        Shutdown = 3,
        ErrorOccurred = 4,
    }
}
