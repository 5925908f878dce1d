using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Callback contract of IVMxProjectServiceV1.
    /// </summary>
    public interface IVMxProjectServiceCallbackV1
    {
        /// <summary>
        /// The project state changed; the client re-evaluates what it can offer.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateCanExecuteEventHandler();
    }
}
