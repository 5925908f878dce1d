namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the backend service. Every member its callers use (join, disown, the
    /// joined backend's paths) is part of the public contract, so it only joins the two.
    /// </summary>
    public interface IMWBackendService : IVMxBackendServiceV1
    {
    }
}
