/*
 * Holds the middleware's start settings (a mode, an app name and a project to open) and checks
 * that they form an allowed combination. GetLicenseKey maps the app name to a license type by
 * exact string match. IsValid checks its rules in a fixed order, traces an error for the first
 * rule that fails and returns false; it returns true only if every rule passes.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWStartInfo: IMWStartInfoLicense
    {
        /// <summary>
        /// Default constructor with necessary parameters
        /// </summary>
        public MWStartInfo(MWModeEnum mode, string anotherAppName, string projectToOpen)
        {
            Mode = mode;
            AnotherAppName = anotherAppName;
            ProjectToOpen = projectToOpen;
        }

        public MWModeEnum Mode { get; set; }

        public string AnotherAppName { get; set; }

        public string ProjectToOpen { get; set; }

        /// <summary>
        /// Return the LicenseFeature based on selection
        /// </summary>
        public VMxBasicLicenseTypeEnum GetLicenseKey
        {
            get
            {
                // The == comparison is ordinal and case-sensitive, so "createmyvirtualmachine"
                // falls through to Unknown.
                if (this.AnotherAppName == "CreateMyVirtualMachine")
                {
                    return VMxBasicLicenseTypeEnum.Developer;
                }
                if (this.AnotherAppName == "RunMyVirtualMachine")
                {
                    return VMxBasicLicenseTypeEnum.Runtime;
                }
                return VMxBasicLicenseTypeEnum.Unknown;
            }
        }

        public bool IsValid()
        {
            // The mode is checked first, so an Unknown mode is reported even when the name or
            // project is also wrong.
            if (Mode == MWModeEnum.Unknown)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "MW is in unknown start-mode!");
                return false;
            }
            // Whitespace-only names such as " " are rejected here as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(AnotherAppName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "The App name is not set but it must set!");
                return false;
            }
            if (Mode == MWModeEnum.StartApp && String.IsNullOrEmpty(AnotherAppName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "If another app should be started, the name cannot be empty!");
                return false;
            }
            // For example, BlackBox with project "a.prj" is rejected here, before the more general
            // project rule below is reached.
            if (Mode == MWModeEnum.BlackBox && !string.IsNullOrWhiteSpace(ProjectToOpen))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "In blackbox mode, ther mustnt be a project to open!");
                return false;
            }
            // Any non-blank project requires StartApp mode, so StartApp with "RunMyVirtualMachine"
            // and "a.prj" passes.
            if (!string.IsNullOrWhiteSpace(ProjectToOpen) && Mode != MWModeEnum.StartApp)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "If there is a project to open, there must be another app to start!");
                return false;
            }
            return true;
        }
    }
}
