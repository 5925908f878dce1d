/*
 * Applies a culture through the helper's SetThreadCultureInfo. The requested culture is used only
 * when it is among the cultures installed beside the executable; otherwise the helper's default
 * culture is used. It returns true only when the requested culture itself was applied.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Globalization;

using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities.Interfaces;

using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Domain;
using Siemens.SAF.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// One service instance serves all calls, and UseSynchronizationContext = false lets WCF run
    /// operations on its own threads instead of on a captured synchronization context.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, IgnoreExtensionDataObject = true, UseSynchronizationContext = false)]
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class VMxApplicationSettingsService : IVMxApplicationSettingsServiceV1
    {
        public bool SetCultureInfo(CultureInfo cultureInfo)
        {
            SUCultureInfoHelper helper = new SUCultureInfoHelper();

            // A null request still switches to the default culture but reports false, the same
            // result as a failed set.
            if (cultureInfo == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Empty CultureInfo -> set default CultureInfo");
                helper.SetThreadCultureInfo(helper.DefaultCultureInfo);
                return false;
            }

            string path = MWPathHelper.GetExecutablePath();
            ISUResult<List<CultureInfo>> result = helper.GetInstalledCultureInfos(path);
            if (!result.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Fail to get Installed Cultures in directory \"{0}\" ; set Default CultureInfo: \"{1}\"", path, helper.DefaultCultureInfo);
                helper.SetThreadCultureInfo(helper.DefaultCultureInfo);
                return false;
            }

            // Membership relies on CultureInfo equality against the list read from the
            // executable's directory.
            if (!result.Value.Contains(cultureInfo))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "CultureInfo \"{0}\" is not installed -> set default CultureInfo \"{1}\"", cultureInfo?.ToString(), helper.DefaultCultureInfo.ToString());
                helper.SetThreadCultureInfo(helper.DefaultCultureInfo);
                return false;
            }

            if (!helper.SetThreadCultureInfo(cultureInfo))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Error in set Cultureinfo \"{0}\"", cultureInfo.ToString());
                // The fallback is skipped when the request already was the default, since setting
                // that culture just failed.
                if (cultureInfo.Name != helper.DefaultCultureInfo.Name)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Set Default CultureInfo: \"{0}\"", helper.DefaultCultureInfo);
                    helper.SetThreadCultureInfo(helper.DefaultCultureInfo);
                }

                return false;
            }

            return true;
        }
    }
}
