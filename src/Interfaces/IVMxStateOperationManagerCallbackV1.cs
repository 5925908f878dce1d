using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Callback contract of IVMxStateOperationManagerV1.
    /// </summary>
    public interface IVMxStateOperationManagerCallbackV1
    {
        /// <summary>
        /// The middleware asks the subscribed client to close the application.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestStopApplication();
    }
}
