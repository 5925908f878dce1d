using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The outcome of a state operation: an error code and, for errors that need a text in the
    /// message (a backend version, for example), the id under which the error service keeps that
    /// text. Zero means no error data.
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxErrorInfo")]
    public class VCErrorInfo : IVMxErrorInfoV1
    {
        /// <summary>
        /// An error code without error data.
        /// </summary>
        /// <param name="errorCode">The error code</param>
        public VCErrorInfo(VMxErrorCodes errorCode)
            : this(errorCode, 0)
        {
        }

        /// <summary>
        /// An error code with the id of its error data in the error service.
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <param name="errorDataId">The id returned by InsertErrorData</param>
        public VCErrorInfo(VMxErrorCodes errorCode, uint errorDataId)
        {
            ErrorCode = errorCode;
            ErrorDataId = errorDataId;
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        [DataMember]
        public VMxErrorCodes ErrorCode { get; private set; }

        /// <summary>
        /// Gets the id of the error data stored in the error service; 0 when there is none.
        /// </summary>
        [DataMember]
        public uint ErrorDataId { get; private set; }
    }
}
