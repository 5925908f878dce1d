using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the version service (VMxVersionService). The result travels as a
    /// VMxVersionElement holding VMxVersionComponent entries.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(VMxVersionElement))]
    [ServiceKnownType(typeof(VCResult<IVMxVersionElementV1>))]
    public interface IVMxVersionServiceV1
    {
        /// <summary>
        /// Reads a version file (root element Info).
        /// </summary>
        /// <param name="xmlFilePath">Path of the version file</param>
        [OperationContract]
        IVCResult<IVMxVersionElementV1> ReadVersions(string xmlFilePath);
    }
}
