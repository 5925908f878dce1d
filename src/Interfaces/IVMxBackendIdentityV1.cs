namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Identity of a backend installation: family and version form a unique pair. On the wire it
    /// is a VMxBackendIdentity (data contract "IVMxBackendIdentity").
    /// </summary>
    public interface IVMxBackendIdentityV1
    {
        /// <summary>
        /// Family name of the backend.
        /// </summary>
        string Family { get; }

        /// <summary>
        /// Version of the backend.
        /// </summary>
        IVMxVersionV1 Version { get; }
    }
}
