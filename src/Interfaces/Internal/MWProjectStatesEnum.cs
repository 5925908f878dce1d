namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Whether the open project has unsaved changes.
    /// </summary>
    public enum MWProjectStatesEnum
    {
        New = 0,
        Clean = 1,
        Dirty = 2,
    }
}
