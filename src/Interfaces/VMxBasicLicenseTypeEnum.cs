namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Main licence of a front end: CmVM (CreateMyVirtualMachine, engineering) or RmVM
    /// (RunMyVirtualMachine, runtime).
    /// </summary>
    public enum VMxBasicLicenseTypeEnum
    {
        Unknown = 0,
        CmVM = 1,
        Developer = CmVM,
        VSIM_FEATUREID_ENGINEERING = CmVM,
        RmVM = 2,
        Runtime = RmVM,
    }
}
