namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Outcome of a state operation. On the wire it is a VCErrorInfo (data contract
    /// "IVMxErrorInfo").
    /// </summary>
    public interface IVMxErrorInfoV1
    {
        /// <summary>
        /// The error code.
        /// </summary>
        VMxErrorCodes ErrorCode { get; }

        /// <summary>
        /// Ticket of the error data kept by the error service (IVMxErrorServiceV1.GetErrorData);
        /// 0 when there is none.
        /// </summary>
        uint ErrorDataId { get; }
    }
}
