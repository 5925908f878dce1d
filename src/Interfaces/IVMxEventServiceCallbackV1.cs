namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Client side of the event service. VMxEventService holds a field of this type but never
    /// takes a callback channel and calls nothing on it, so the interface has no members and
    /// IVMxEventServiceV1 names no callback contract.
    /// </summary>
    public interface IVMxEventServiceCallbackV1
    {
    }
}
