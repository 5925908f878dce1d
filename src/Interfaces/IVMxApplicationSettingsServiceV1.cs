using System.Globalization;
using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the application settings service (VMxApplicationSettingsService).
    /// </summary>
    [ServiceContract]
    public interface IVMxApplicationSettingsServiceV1
    {
        /// <summary>
        /// Sets the culture if it is installed beside the program; otherwise sets the default
        /// culture and returns false.
        /// </summary>
        [OperationContract]
        bool SetCultureInfo(CultureInfo cultureInfo);
    }
}
