namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// License part of the start info: which basic license the started front end needs.
    /// </summary>
    public interface IMWStartInfoLicense
    {
        /// <summary>
        /// Basic license that belongs to the other application's name.
        /// </summary>
        VMxBasicLicenseTypeEnum GetLicenseKey { get; }
    }
}
