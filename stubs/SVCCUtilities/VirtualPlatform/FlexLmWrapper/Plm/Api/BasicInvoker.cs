// Stand-in for the outside licence library (FlexLM wrapper): a licence server that always refuses.
using System.Collections.Generic;
using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api.Interfaces;
using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types;

namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api
{
    /// <summary>
    /// Connection-level calls of the licence-server stand-in. There is no licence server here, and
    /// nothing (key, setting, environment variable) can make one appear: Connect, Disconnect and
    /// AskLicenseFileInfo always fail with <see cref="NoLicenseServer"/>. Product settings are kept,
    /// only to name the server in the error text.
    /// </summary>
    public class BasicInvoker : IBasicInvoker
    {
        /// <summary>Error: no licence server, so no licence can be granted.</summary>
        internal const int NoLicenseServer = 1;

        /// <summary>Error: the module is not checked out, so it cannot be checked in.</summary>
        internal const int ModuleNotHeld = 2;

        /// <summary>Error: a blank module name or setting value.</summary>
        internal const int InvalidArgument = 3;

        private readonly object _lockObject;
        private readonly Dictionary<ProductInfo, string> _productInfo = new Dictionary<ProductInfo, string>();

        /// <summary>
        /// Makes the invoker; calls are serialised on the given lock object.
        /// </summary>
        public BasicInvoker(object lockObject)
        {
            _lockObject = lockObject ?? new object();
        }

        /// <summary>Always fails: there is no licence server.</summary>
        public int Connect()
        {
            lock (_lockObject)
            {
                return NoLicenseServer;
            }
        }

        /// <summary>Always fails: the invoker is never connected.</summary>
        public int Disconnect(DisconnectOption option)
        {
            lock (_lockObject)
            {
                return NoLicenseServer;
            }
        }

        /// <summary>Keeps the setting; fails only for a null value.</summary>
        public int SetProductInfo(ProductInfo productInfo, string value)
        {
            lock (_lockObject)
            {
                if (value == null)
                {
                    return InvalidArgument;
                }
                _productInfo[productInfo] = value;
                return 0;
            }
        }

        /// <summary>Gives an empty list and fails: there is no licence file or server.</summary>
        public int AskLicenseFileInfo(Info info, out LicenseFileInfo[] licenseFileInfo)
        {
            lock (_lockObject)
            {
                licenseFileInfo = new LicenseFileInfo[0];
                return NoLicenseServer;
            }
        }

        /// <summary>Explains any code as text; the conversion itself always succeeds (returns 0).</summary>
        public int ConvertErrorCodeToString(int errorCode, out string error)
        {
            lock (_lockObject)
            {
                switch (errorCode)
                {
                    case 0:
                        error = "No error.";
                        break;
                    case NoLicenseServer:
                        _productInfo.TryGetValue(ProductInfo.PLMServer, out string server);
                        error = "No licence server available" + (string.IsNullOrWhiteSpace(server) ? "" : " (configured: \"" + server + "\")")
                            + ": this installation grants no licences (code " + errorCode + ").";
                        break;
                    case ModuleNotHeld:
                        error = "The licence module is not checked out (code " + errorCode + ").";
                        break;
                    case InvalidArgument:
                        error = "Invalid module name or setting value (code " + errorCode + ").";
                        break;
                    default:
                        error = "Unknown licence error (code " + errorCode + ").";
                        break;
                }
                return 0;
            }
        }
    }
}
