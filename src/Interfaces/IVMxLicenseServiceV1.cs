using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the licence service (VMxLicenseService): main and optional licences of
    /// the running front end.
    /// </summary>
    [ServiceContract]
    public interface IVMxLicenseServiceV1
    {
        /// <summary>
        /// True if the main licence of the running front end is in use.
        /// </summary>
        [OperationContract]
        bool IsLicensed();

        /// <summary>
        /// True if the optional licence is granted.
        /// </summary>
        [OperationContract]
        bool IsOptionalLicenseGranted(VMxOptionalLicenseTypeEnum licenseTypeEnum);

        /// <summary>
        /// Requests the main licence of the running front end.
        /// </summary>
        [OperationContract]
        bool GrantLicense();

        /// <summary>
        /// Requests an optional licence.
        /// </summary>
        [OperationContract]
        bool GrantOptionalLicense(VMxOptionalLicenseTypeEnum licenseTypeEnum);

        /// <summary>
        /// Releases an optional licence.
        /// </summary>
        [OperationContract]
        bool FreeOptionalLicense(VMxOptionalLicenseTypeEnum licenseTypeEnum);

        /// <summary>
        /// True if the basic licence is in use.
        /// </summary>
        [OperationContract]
        bool CheckIfLicenseIsUsed(VMxBasicLicenseTypeEnum licenseTypeEnum);
    }
}
