using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the state operation manager (MWStateOperationManager): queues session
    /// operations (open, save, close, boot, ...) and runs them one after another. A parameter
    /// travels as object: a string (file name, reset type) or a VMxSchedulingVelocityEnum.
    /// Results travel as VCResult holding a VCErrorInfo.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IVMxStateOperationManagerCallbackV1))]
    [ServiceKnownType(typeof(VCErrorInfo))]
    [ServiceKnownType(typeof(VCResult<IVMxErrorInfoV1>))]
    [ServiceKnownType(typeof(VMxSchedulingVelocityEnum))]
    public interface IVMxStateOperationManagerV1
    {
        /// <summary>
        /// Queues the operation and waits for its result.
        /// </summary>
        [OperationContract(Name = "RequestAndWaitForOperation")]
        IVCResult<IVMxErrorInfoV1> RequestAndWaitForOperation(VMxStateOperationEnum operationType);

        /// <summary>
        /// Queues the operation with its parameter and waits for its result.
        /// </summary>
        [OperationContract(Name = "RequestAndWaitForOperationWithParameter")]
        IVCResult<IVMxErrorInfoV1> RequestAndWaitForOperation(VMxStateOperationEnum operationType, object param);

        /// <summary>
        /// Queues the operation; true only means it was queued.
        /// </summary>
        [OperationContract(Name = "RequestOperation")]
        bool RequestOperation(VMxStateOperationEnum operationType);

        /// <summary>
        /// Queues the operation with its parameter; true only means it was queued.
        /// </summary>
        [OperationContract(Name = "RequestOperationWithParameter")]
        bool RequestOperation(VMxStateOperationEnum operationType, object param);

        /// <summary>
        /// Takes the caller's callback channel.
        /// </summary>
        [OperationContract]
        void Subscribe();

        /// <summary>
        /// Ends the subscription.
        /// </summary>
        [OperationContract]
        void Unsubscribe();
    }
}
