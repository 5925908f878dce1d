namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Visibility of an OA data dictionary entry; stored as int32 in the catalog record table.
    /// </summary>
    public enum VMxOAVisibilityEnum
    {
        Public = 0,
    }
}
