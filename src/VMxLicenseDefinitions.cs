/*
 * Gathers four license key strings as public constants, so callers refer to them by name instead
 * of repeating the literal text.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxLicenseDefinitions
    {
        public const string Simulation3DOptionalLicenseKey = "SIFDVMX3PL0100L";
        public const string OAOptionalLicenseKey = "SIFDVMXOPL0100L";
        public const string AnotherAppLicenseKeyCMVM = "SIFDVMC4PL0100L";
        public const string AnotherAppLicenseKeyRMVM = "SIFDVMM4PL0100L";
    }
}
