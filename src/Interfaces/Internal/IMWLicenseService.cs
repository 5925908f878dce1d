namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the license service: takes and frees the licenses.
    /// </summary>
    public interface IMWLicenseService
    {
        /// <summary>
        /// True if the basic license has been granted.
        /// </summary>
        bool IsLicensed();

        /// <summary>
        /// Takes the basic license.
        /// </summary>
        bool GrantLicense();

        /// <summary>
        /// Takes the given optional license.
        /// </summary>
        bool GrantOptionalLicense(VMxOptionalLicenseTypeEnum licenseTypeEnum);

        /// <summary>
        /// Frees the given optional license.
        /// </summary>
        bool FreeOptionalLicense(VMxOptionalLicenseTypeEnum licenseTypeEnum);

        /// <summary>
        /// True if the given basic license is the one in use.
        /// </summary>
        bool CheckIfLicenseIsUsed(VMxBasicLicenseTypeEnum licenseTypeEnum);
    }
}
