using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the error service (VMxErrorService): error data behind the tickets of
    /// IVMxErrorInfoV1.ErrorDataId and the processes that block the project file.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(VCResult<object>))]
    public interface IVMxErrorServiceV1
    {
        /// <summary>
        /// Error data stored under the ticket; each ticket yields its data once.
        /// </summary>
        [OperationContract]
        IVCResult<object> GetErrorData(uint ticketId);

        /// <summary>
        /// Names of the processes that lock the project files.
        /// </summary>
        [OperationContract]
        string GetBlockingProcesses();
    }
}
