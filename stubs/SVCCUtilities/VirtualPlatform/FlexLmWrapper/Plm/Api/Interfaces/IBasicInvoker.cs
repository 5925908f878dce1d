// Stand-in for the outside licence library (FlexLM wrapper): connection-level calls.
using Siemens.VirtualPlatform.FlexLmWrapper.Plm.Types;

namespace Siemens.VirtualPlatform.FlexLmWrapper.Plm.Api.Interfaces
{
    /// <summary>
    /// Connection-level calls into the licence library. Every call returns 0 on success, otherwise
    /// an error code that <see cref="ConvertErrorCodeToString"/> explains.
    /// </summary>
    public interface IBasicInvoker
    {
        /// <summary>Connects to the licence server.</summary>
        int Connect();

        /// <summary>Disconnects from the licence server.</summary>
        int Disconnect(DisconnectOption option);

        /// <summary>Sets one product setting; call before Connect.</summary>
        int SetProductInfo(ProductInfo productInfo, string value);

        /// <summary>Lists the licence files in use.</summary>
        int AskLicenseFileInfo(Info info, out LicenseFileInfo[] licenseFileInfo);

        /// <summary>Explains an error code.</summary>
        int ConvertErrorCodeToString(int errorCode, out string error);
    }
}
