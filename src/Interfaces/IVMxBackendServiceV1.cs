using System.Collections.ObjectModel;
using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the backend service (VMxBackendService): the catalogue of installed
    /// backends and the backend joined by the open project. Identities travel as
    /// VMxBackendIdentity holding a VMxVersion; results as VCResult.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(VMxBackendIdentity))]
    [ServiceKnownType(typeof(VMxVersion))]
    [ServiceKnownType(typeof(VCResult<string>))]
    [ServiceKnownType(typeof(VCResult<IVMxBackendIdentityV1>))]
    [ServiceKnownType(typeof(VCResult<ReadOnlyCollection<IVMxBackendIdentityV1>>))]
    [ServiceKnownType(typeof(VCResult<ReadOnlyCollection<string>>))]
    public interface IVMxBackendServiceV1
    {
        /// <summary>
        /// True if at least one backend is installed.
        /// </summary>
        [OperationContract]
        bool HasInstalledBackends();

        /// <summary>
        /// True while a backend is joined.
        /// </summary>
        [OperationContract]
        bool HasJoinedBackend();

        /// <summary>
        /// Leaves the joined backend.
        /// </summary>
        [OperationContract]
        bool DisownBackend();

        /// <summary>
        /// True if a backend of the given version is installed.
        /// </summary>
        [OperationContract]
        bool HasInstalledBackend(IVMxVersionV1 version);

        /// <summary>
        /// Identity of the installed backend with the given display version.
        /// </summary>
        [OperationContract]
        IVCResult<IVMxBackendIdentityV1> GetInstalledBackendVersion(string displayVersion);

        /// <summary>
        /// Identities of all installed backends.
        /// </summary>
        [OperationContract]
        IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> GetInstalledBackendCollection();

        /// <summary>
        /// Identity of the selected (joined) backend; null if none.
        /// </summary>
        IVMxBackendIdentityV1 CurrentlySelectedBackendInfo
        {
            [OperationContract]
            get;
            [OperationContract]
            set;
        }

        /// <summary>
        /// Display version of the selected backend.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetCurrentlySelectedBackendDisplayVersion();

        /// <summary>
        /// Main configuration file (vmxbackend.xml) of the joined backend.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetCurrentBackendConfigFile();

        /// <summary>
        /// Installation folder of the joined backend.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetCurrentBackendPath();

        /// <summary>
        /// Joins the backend with the given identity.
        /// </summary>
        [OperationContract]
        bool JoinBackend(IVMxBackendIdentityV1 version);

        /// <summary>
        /// Display version of the backend with the given identity.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetBackendDisplayVersion(IVMxBackendIdentityV1 backendIdentity);

        /// <summary>
        /// Template folder of the backend with the given display version.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetBackendTemplatePath(string displayVersion);

        /// <summary>
        /// Display versions of all installed backends.
        /// </summary>
        [OperationContract]
        IVCResult<ReadOnlyCollection<string>> GetDisplayVersionsOfAllInstalledBackends();

        /// <summary>
        /// Memory card folder of the joined backend for the 3D simulation.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetMemoryCardDirectory();

        /// <summary>
        /// True if the memory card of the joined backend holds a 3D model.
        /// </summary>
        [OperationContract]
        bool HasMemoryCard3DModell();
    }
}
