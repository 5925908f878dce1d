namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One installed backend as found in the backend catalogue.
    /// </summary>
    public interface IMWBackendInfo
    {
        /// <summary>
        /// Version string as shown to the user.
        /// </summary>
        string DisplayVersion { get; }

        /// <summary>
        /// Identity (family and version) of the backend.
        /// </summary>
        IVMxBackendIdentityV1 GetIdentity();
    }
}
