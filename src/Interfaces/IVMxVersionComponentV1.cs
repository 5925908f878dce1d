namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// One component entry of a version file. On the wire it is a VMxVersionComponent (data
    /// contract "IVMxVersionComponent").
    /// </summary>
    public interface IVMxVersionComponentV1
    {
        /// <summary>
        /// Name of the component.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Version text of the component.
        /// </summary>
        string Version { get; }
    }
}
