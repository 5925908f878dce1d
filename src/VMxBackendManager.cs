/*
 * Gives callers a backend manager whose parameterless constructor wires a VMxBackendManagerImpl to
 * a registry helper and a path helper, then passes every query straight through to it. Each method
 * first checks that the implementation exists. If it does not, the method traces an error and
 * returns a newly constructed result of the expected type instead of throwing; otherwise it
 * returns the implementation's result unchanged. The class holds no state beyond that one
 * implementation reference.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Synchronous frontend to VMxBackendAccess
    /// </summary>
    public class VMxBackendManager : IMWBackendManager
    {
        /// <summary>
        /// Assigned only in the constructor; every public method checks it for null before use.
        /// </summary>
        private IMWBackendManager _impl;

        public VMxBackendManager()
        {
         
            // The concrete VCRegistryHelper and SUPath objects are chosen here and handed to the
            // implementation as IVCRegistryHelper and ISUPath.
            IVCRegistryHelper registryHelper = new VCRegistryHelper();
            ISUPath path = new SUPath();
            _impl = new VMxBackendManagerImpl(registryHelper, path);
            
        }

        /// <summary>
        /// Gets the installation path of an installed backend
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public IVCResult<string> GetBackendInstallationPath(IVMxBackendIdentityV1 identity)
        {
            if(_impl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");
                // The fallback is a result built with no arguments; what that means for success or
                // value is decided by VCResult, not here.
                return new VCResult<string>();
            }

            // The identity is passed on as received, so checking it, null included, is left to the
            // implementation.
            return _impl.GetBackendInstallationPath(identity);

        }

        /// <summary>
        /// Gets the path to the template directory of an backend installation
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public IVCResult<string> GetBackendTemplatePath(IVMxBackendIdentityV1 identity)
        {
            if(_impl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");
                return new VCResult<string>();
            }

            return _impl.GetBackendTemplatePath(identity);

        }

        /// <summary>
        /// GetInstalledBackends returns all installed backends with unique identifier
        /// </summary>
        /// <returns></returns>
        public IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> GetInstalledBackends()
        {
            if(_impl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");
                return new VCResult<ReadOnlyCollection<IVMxBackendIdentityV1>>();
            }

            return _impl.GetInstalledBackends();
        }

        /// <summary>
        /// Returns the installed backends' display version strings rather than the identities that
        /// GetInstalledBackends gives.
        /// </summary>
        public IVCResult<ReadOnlyCollection<string>> GetInstalledBackendsDisplayVersionStr()
        {
            if (_impl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");
                return new VCResult<ReadOnlyCollection<string>>();
            }

            return _impl.GetInstalledBackendsDisplayVersionStr();
        }

        /// <summary>
        /// Gets the path to the main config xml file of a backend installation
        /// (\\923  \\solution\\system\\vmxbackend.xml)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IVCResult<string> GetMainConfigPath(IVMxBackendIdentityV1 id)
        {
            if(_impl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");
                return new VCResult<string>();
            }

            return _impl.GetMainConfigPath(id);
        }

        /// <summary>
        /// Gets the identifier of an installed backend based on a given version string
        /// </summary>
        /// <param name="displayVersion"></param>
        /// <returns></returns>
        public IVCResult<IVMxBackendIdentityV1> GetInstalledBackendVersion(string displayVersion)
        {
            // Maps a display version string to an identity, the reverse of
            // GetInstalledBackendDisplayVersion below; both are answered entirely by the
            // implementation.
            if (_impl == null)
            {

                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");

                return new VCResult<IVMxBackendIdentityV1>();
            }

            return _impl.GetInstalledBackendVersion(displayVersion);
        }

        public IVCResult<string> GetInstalledBackendDisplayVersion(IVMxBackendIdentityV1 backendIdentity)
        {
            if (_impl == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BackendManager implementation is null!");

                return new VCResult<string>();
            }

            return _impl.GetInstalledBackendDisplayVersion(backendIdentity);
        }
    }
}
