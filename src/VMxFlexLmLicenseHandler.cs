/*
 * Wraps the FlexLm license API behind methods that return a bool or a sentinel value instead of
 * raw status codes. Every call goes through one of two static invokers built around a shared
 * singleton lock object. All instances therefore share the same underlying connection calls. A
 * call returning 0 counts as success. Any other code is turned into readable text, traced, and
 * kept as the last error. The expected order is Connect first, then module queries and
 * Enter/LeaveModule, then Disconnect, which checks licenses back in.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System.Collections.Generic;

    using Siemens.SAF.Libraries.Infrastructure.BTrace;
    using Siemens.VirtualCommisioning.Utilities;
    using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api;
    using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api.Interfaces;
    using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types;
    using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Utils;
    using Siemens.VirtualPlatform.LicenseUtilities;

    public class VMxFlexLmLicenseHandler
    {
        /// <summary>
        /// The invokers are static and share one lock object, so every handler instance goes
        /// through the same serialized API access. Because the setter is internal, code in the same
        /// assembly can replace them before use.
        /// </summary>
        internal static IBasicInvoker BasicInvoker { private get; set; } = new BasicInvoker(SingletonLockObject.LockObject);
        internal static IModulesInvoker ModulesInvoker { private get; set; } = new ModulesInvoker(SingletonLockObject.LockObject);

        /// <summary>
        /// Holds the message of the most recent failed call. It is only written on failure, so a
        /// later successful call leaves an older message in place.
        /// </summary>
        private string _lastError = string.Empty;

        /// <summary>
        /// Current active basic license.
        /// </summary>
        private string _activeBasicLicense = string.Empty;

        /// <summary>
        /// List of active optional license.
        /// </summary>
        private List<string> _activeOptionalLicenses = new List<string>();

        public VMxFlexLmLicenseHandler() { }

        /// <summary>
        /// The results of the product-info steps are ignored here. A failed SetProductInfo still
        /// traces and sets _lastError, but Connect's return value reflects only the final
        /// BasicInvoker.Connect call.
        /// </summary>
        public bool Connect(string productName, string productVersion)
        {
            SetProductInfo(ProductInfo.Product, productName);
            SetProductInfo(ProductInfo.Version, productVersion);
            // The PLM server setting is only sent when the registry returns non-blank text.
            // Otherwise the API's own default is left alone.
            string plmServer = LicenseRegistryAccess.ReadLicensePathsFromRegistry();
            if (!string.IsNullOrWhiteSpace(plmServer))
            {
                SetProductInfo(ProductInfo.PLMServer, plmServer);
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "productinfo set to server \"" + plmServer + "\"");
            }
            int result = BasicInvoker.Connect();
            return HandleError(result, "Connection failed with the following error: ");
        }

        public bool AskPresenceOfModule(string moduleName)
        {
            int result = ModulesInvoker.AskPresence(moduleName);
            return HandleError(result, "Module presence could not be verified, the error message is: ");
        }
        /// <summary>
        /// EnterModule and LeaveModule are meant to be used as a pair: the first checks a module's
        /// license out and the second checks it back in.
        /// </summary>
        public bool EnterModule(string moduleName)
        {
            int result = ModulesInvoker.EnterModule(moduleName);
            return HandleError(result, "Couldn't check out the license module, the error message is: ");
        }

        public bool LeaveModule(string moduleName)
        {
            int result = ModulesInvoker.LeaveModule(moduleName);
            return HandleError(result, "Couldn't check in the license module, the error message is: ");
        }

        public bool Disconnect()
        {
            // CheckInLicenses asks the API to return every checked-out license as part of
            // disconnecting.
            int result = BasicInvoker.Disconnect(DisconnectOption.CheckInLicenses);
            return HandleError(result, "Disconnect failed with the following error: ");
        }

        /// <summary>
        /// licenseFileInfo is filled by the invoker even when the call fails. Callers should only
        /// rely on it when the return value is true.
        /// </summary>
        public bool AskLicenseFileInfo(out LicenseFileInfo[] licenseFileInfo)
        {
            var result = BasicInvoker.AskLicenseFileInfo(Info.LicenseFileInfo, out licenseFileInfo);
            return HandleError(result, "Failed to ask license info with the following error: ");
		}

		public string GetLastError()
        {
            return _lastError;
        }

        private bool SetProductInfo(ProductInfo productInfo, string value)
        {
            int result = BasicInvoker.SetProductInfo(productInfo, value);
            return HandleError(result, "Setting product info failed with the following error: ");
        }

        /// <summary>
        /// If converting the code to text fails as well, the message falls back to the numeric
        /// code. Code 5, for example, gives "...Error code: 5".
        /// </summary>
        private string ConvertErrorCodeToString(int errorCode)
        {
            int convertStatus = BasicInvoker.ConvertErrorCodeToString(errorCode, out string error);
            if (convertStatus != 0)
            {
                return "Can't perform the action because an error happened. Error code: " + errorCode;
            }
            return error;
        }

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <returns><c>true</c>, if there is no error, <c>false</c> if there is an error.</returns>
        /// <param name="result">Result.</param>
        /// <param name="errorMessage">Error message.</param>
        private bool HandleError(int result, string errorMessage)
        {
            if (result != 0)
            {
                _lastError = errorMessage + ConvertErrorCodeToString(result);
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), _lastError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A blank license string is answered with a default VCResult without calling the API.
        /// Otherwise the value is true only when the API reports exactly 1, and the success flag
        /// comes from HandleError on the call's status.
        /// </summary>
        public VCResult<bool> IsLicenseActive(string licenseString)
        {
            if (string.IsNullOrWhiteSpace(licenseString))
            {
                return new VCResult<bool>();
            }
            int isActive = 0;
            int result = ModulesInvoker.AskActiveModule(licenseString, ref isActive);
            return new VCResult<bool>(isActive == 1, HandleError(result, "Failed to ask license info with the following error: "));
        }

        /// <summary>
        /// The status code from the API call is not checked here, so a failed query is not traced
        /// and does not set _lastError.
        /// </summary>
        public List<string> GetLicenseList()
        {
            ModulesInvoker.AskUnauthenticatedModuleList(out string[] modulesArray);
            return new List<string>(modulesArray);
        }

        /// <summary>
        /// Gets the module count for the desired license.
        /// </summary>
        /// <returns>The module count for the desired license.</returns>
        /// <param name="module">The license string.</param>
        public int GetModuleCount(string module)
        {
            // Returns -1 both for a blank module name and for a failed API call. This sets failure
            // apart from a real count of 0.
            if (string.IsNullOrWhiteSpace(module))
            {
                return -1;
            }
            int count = 0;
            int result = ModulesInvoker.AskModuleCount(module, ref count);
            if (HandleError(result, "Setting product info failed with the following error: "))
            {
                return count;
            }
            return -1;
        }

        /// <summary>
        /// Gets the module expiration in days.
        /// </summary>
        /// <returns>The module expiration in days.</returns>
        /// <param name="module">The license string.</param>
        public long GetExpirationInDays(string module)
        {
            // As with GetModuleCount, -1 marks a blank name or a failed call. Any other value is
            // the day count reported by the API.
            if (string.IsNullOrWhiteSpace(module))
            {
                return -1;
            }
            long days = 0;
            int result = ModulesInvoker.GetModuleExpiration(module, ref days);
            if (HandleError(result, "Setting product info failed with the following error: "))
            {
                return days;
            }
            return -1;
        }
    }
}
