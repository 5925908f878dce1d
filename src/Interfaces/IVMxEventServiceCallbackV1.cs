using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Client side of the event service: a subscribed client gets every event that is not internal
    /// to the middleware, as the concrete data contract (Mono's callback channel takes no known types).
    /// </summary>
    public interface IVMxEventServiceCallbackV1
    {
        [OperationContract(IsOneWay = true)]
        void OnVCEvent(VMxEvent vcEvent);
    }
}
