namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Access rights of an OA data dictionary entry; stored as int32 in the catalog record table.
    /// </summary>
    public enum VMxOAAccessEnum
    {
        /// <summary>Read-only.</summary>
        Read = 0,
        ReadWrite = 1,
    }
}
