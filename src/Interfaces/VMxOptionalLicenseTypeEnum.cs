namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Optional licences granted on top of the main licence.
    /// </summary>
    public enum VMxOptionalLicenseTypeEnum
    {
        Option3D = 0,
        E_VSIM_FEATUREID_3D = Option3D,
        /// <summary>The open (OA) / SIMIT connector licence.</summary>
        OptionSimIt = 1,
        OA = OptionSimIt,
    }
}
