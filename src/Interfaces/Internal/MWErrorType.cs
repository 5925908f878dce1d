namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Kind of an error kept by the error service. Components write it as the signed byte
    /// LastError of their catalog, so every value fits an sbyte.
    /// </summary>
    public enum MWErrorType
    {
        Undefined = -1,
        None = 0,
        NoError = None,
        /// <summary>Error while loading work data.</summary>
        E_LOADED = 1,
        E_SAVE_ERROR = 2,
        /// <summary>A process holds a lock; the data is its process id.</summary>
        ProcessLocked = 3,
    }
}
