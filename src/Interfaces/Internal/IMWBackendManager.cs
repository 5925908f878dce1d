using System.Collections.ObjectModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Catalogue of the installed backends.
    /// </summary>
    public interface IMWBackendManager
    {
        /// <summary>
        /// Installation folder of the backend with the given identity.
        /// </summary>
        IVCResult<string> GetBackendInstallationPath(IVMxBackendIdentityV1 identity);

        /// <summary>
        /// Template folder of the backend with the given identity.
        /// </summary>
        IVCResult<string> GetBackendTemplatePath(IVMxBackendIdentityV1 identity);

        /// <summary>
        /// Identities of all installed backends.
        /// </summary>
        IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> GetInstalledBackends();

        /// <summary>
        /// Display versions of all installed backends.
        /// </summary>
        IVCResult<ReadOnlyCollection<string>> GetInstalledBackendsDisplayVersionStr();

        /// <summary>
        /// Main configuration file (vmxbackend.xml) of the backend with the given identity.
        /// </summary>
        IVCResult<string> GetMainConfigPath(IVMxBackendIdentityV1 id);

        /// <summary>
        /// Identity of the installed backend with the given display version.
        /// </summary>
        IVCResult<IVMxBackendIdentityV1> GetInstalledBackendVersion(string displayVersion);

        /// <summary>
        /// Display version of the installed backend with the given identity.
        /// </summary>
        IVCResult<string> GetInstalledBackendDisplayVersion(IVMxBackendIdentityV1 backendIdentity);
    }
}
