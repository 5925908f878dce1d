/*
 * Finds installed CNC backends by reading registry subkeys under one root key and turning each
 * valid subkey into a VMxBackendInfo. It then answers queries about those backends: their install,
 * template and main config paths, their display versions, and lookups from a display version to an
 * identity and back. The list is built once, by a Lazy, the first time any query reads it. Later
 * queries reuse that list, including a null result if the first scan failed. Every failure is
 * traced and answered with a default-constructed result object rather than an exception, and no
 * backend is returned in that case.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualCommisioning.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Implements IMWBackendManager over the registry helper for registry reads and the path helper
    /// for joining path parts. Neither helper is checked in the constructor; each method checks
    /// them where it needs them.
    /// </summary>
    internal class VMxBackendManagerImpl: IMWBackendManager
    {
        /// <summary>
        /// Used only inside the Lazy factory and when reading one subkey; when it is null the scan
        /// returns null and every query fails.
        /// </summary>
        private IVCRegistryHelper _registryHelper;
        /// <summary>
        /// Joins registry-supplied path parts for the template, install and main config paths.
        /// </summary>
        private ISUPath _pathHelper;
        /// <summary>
        /// Holds the scan result after the first read of Value; the factory runs at most once per
        /// instance, so a null or partial result stays until a new instance is created.
        /// </summary>
        private Lazy<List<VMxBackendInfo>> _lazyListInstalledBackends;

        internal VMxBackendManagerImpl(IVCRegistryHelper registryHelper, ISUPath pathHelper)
        {
            // Creating the Lazy before the helpers are assigned is harmless, because the factory
            // only runs on the first Value read, after the constructor has finished.
            this._lazyListInstalledBackends = new Lazy<List<VMxBackendInfo>>(this.LazyListInstalledBackendsInitialization);
            this._registryHelper = registryHelper;
            this._pathHelper = pathHelper;
        }
        /// <summary>
        /// Builds one backend description from the registry, or returns null after tracing the
        /// first missing or invalid piece. The base path comes from one relative key under
        /// "root\name". The config subpath, family, version and display version all come from a
        /// second relative key under the same subkey.
        /// </summary>
        private VMxBackendInfo GetBackendInfoForSubKeyName(string backendSubKeyName, string backendSubKeyPath)
        {
            VMxBackendInfo vmxBackendInfo = null;
            if (this._registryHelper == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not load backend infos, registryHelper needed!");
                return vmxBackendInfo;
            }
            if (string.IsNullOrWhiteSpace(backendSubKeyName))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Name of potential backend candidate is empty!");
                return vmxBackendInfo;
            }
            if (string.IsNullOrWhiteSpace(backendSubKeyPath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Registry key that should hold the backends is empty!");
                return vmxBackendInfo;
            }
            
            try
            {
                // Only subkeys with this prefix, in any case, are treated as backends. Other
                // subkeys under the same root are ignored and traced at info level, not as errors.
                if (!backendSubKeyName.StartsWith("SINUMERIK_CNC-SW", StringComparison.OrdinalIgnoreCase))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Backend has to start with \"{0}\", \"{1}\" is no backend", "SINUMERIK_CNC-SW", backendSubKeyName);
                    return vmxBackendInfo;
                }
            }
            catch (ArgumentNullException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Backend-RegistryKey StartsWitch threw an exception: \"{0}\"", ex.ToString());
                return vmxBackendInfo;
            }
            
            // For root R and subkey name N this reads "R\N\" plus the relative key constant. The
            // value name is a separate constant, so the key path and the value name must both
            // match the registry layout.
            string subKeyPathRequestedRegistryPath = backendSubKeyPath + "\\" + backendSubKeyName + "\\" + VMxBackendConstants.REGISTRY_RELATIVE_KEY_PATH_STR;
            IVCResult<string> pathResult = this._registryHelper.ReadLocalMachineSubKeyString(subKeyPathRequestedRegistryPath, VMxBackendConstants.REGISTRY_RELATIVE_NAME_PATH_STR);
            if (!pathResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not open SubKey \"{0}\" (\"{1}\")", VMxBackendConstants.REGISTRY_RELATIVE_NAME_PATH_STR, subKeyPathRequestedRegistryPath);
                return vmxBackendInfo;
            }
            string path = pathResult.Value;
            
            // This second key is reused for the family, version and display version reads below,
            // so all four values must sit under it.
            string xmlRequestConfigRegistryPath = backendSubKeyPath + "\\" + backendSubKeyName + "\\" + VMxBackendConstants.REGISTRY_RELATIVE_KEY_ADDITIONAL_PATH_STR;
            IVCResult<string> configSubPathResult = this._registryHelper.ReadLocalMachineSubKeyString(xmlRequestConfigRegistryPath, VMxBackendConstants.REGISTRY_RELATIVE_KEY_ADDITIONAL_NAME_STR);
            if (!configSubPathResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not open SubKey \"{0}\" (\"{1}\")", VMxBackendConstants.REGISTRY_RELATIVE_KEY_ADDITIONAL_NAME_STR, xmlRequestConfigRegistryPath);
                return vmxBackendInfo;
            }
            string configSubPath = configSubPathResult.Value;

            // The family string is stored as read; only the later IsValid call can reject a blank
            // one.
            IVCResult<string> familyResult = this._registryHelper.ReadLocalMachineSubKeyString(xmlRequestConfigRegistryPath, VMxBackendConstants.REGISTRY_RELATIVE_KEY_FAMILY_INTERNAL_STR);
            if (!familyResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not open SubKey \"{0}\" (\"{1}\")", VMxBackendConstants.REGISTRY_RELATIVE_KEY_FAMILY_INTERNAL_STR, xmlRequestConfigRegistryPath);
                return vmxBackendInfo;
            }
            string internalFamilyStr = familyResult.Value;
            

            // The base path must be non-blank, but the config subpath only needs to be non-null,
            // so an empty subpath passes and the install path is then built from the base path and
            // an empty part.
            if (string.IsNullOrWhiteSpace(path) || configSubPath == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not determine path to backend \"{0}\"", backendSubKeyName);
                return vmxBackendInfo;
            }

            // The template directory hangs off the base path, not the install path, so changing
            // the config subpath does not move the templates.
            ISUResult<string> pathTemplate = this._pathHelper.Combine(path, "templates");
            if (!pathTemplate.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not determine template path to backend from parts: \"{0}\" + \"{1}\"", path, "templates");
                return vmxBackendInfo;
            }
            string template = pathTemplate.Value;

            // The install path is the base path joined with the config subpath read from the
            // second key.
            ISUResult<string> pathInstall = this._pathHelper.Combine(path, configSubPath);
            if (!pathInstall.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not determine path to backend from parts: \"{0}\" + \"{1}\"", path, configSubPath);
                return vmxBackendInfo;
            }
            string installPath = pathInstall.Value;


            IVCResult<string> versionResult = this._registryHelper.ReadLocalMachineSubKeyString(xmlRequestConfigRegistryPath, VMxBackendConstants.REGISTRY_RELATIVE_KEY_VERSION_STR);
            if (!versionResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not open SubKey \"{0}\" (\"{1}\")", VMxBackendConstants.REGISTRY_RELATIVE_KEY_VERSION_STR, xmlRequestConfigRegistryPath);
                return vmxBackendInfo;
            }
            string version = versionResult.Value;

            IVCResult<string> displayVersionResult = this._registryHelper.ReadLocalMachineSubKeyString(xmlRequestConfigRegistryPath, VMxBackendConstants.REGISTRY_RELATIVE_KEY_DISPLAYVERSION_STR);
            if (!displayVersionResult.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not open SubKey \"{0}\" (\"{1}\")", VMxBackendConstants.REGISTRY_RELATIVE_KEY_DISPLAYVERSION_STR, xmlRequestConfigRegistryPath);
                return vmxBackendInfo;
            }
            string displayVersion = displayVersionResult.Value;

            // The version must parse into a VMxVersion because lookups by identity compare parsed
            // versions. The display version only has to be non-blank, since it is matched as plain
            // text.
            VMxVersion parsedVersion = new VMxVersion();
            if (!parsedVersion.Parse(version))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get version from registry for backend \"{0}\"", backendSubKeyName);
                return vmxBackendInfo;
            }
            if (string.IsNullOrWhiteSpace(displayVersion))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get displayVersion from registry for backend \"{0}\"", backendSubKeyName);
                return vmxBackendInfo;
            }

            // The constructor gets the family, parsed version, display version, install path and
            // template path in that order. IsValid is a final gate, so a candidate can pass every
            // earlier check and still be dropped here.
            VMxBackendInfo backendInfo = new VMxBackendInfo(internalFamilyStr, parsedVersion, displayVersion, installPath, template);
            if (!backendInfo.IsValid())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not determine all needed info for backend \"{0}\"", backendSubKeyName);
                return vmxBackendInfo;
            }
            return backendInfo;
        }

        /// <summary>
        /// Factory for the Lazy list. It returns null when there is no registry helper, when
        /// listing the root fails, or when the root key is absent. Otherwise it returns a list that
        /// may be empty. Callers treat null as "could not load" and an empty list as a valid result
        /// with no backends.
        /// </summary>
        private List<VMxBackendInfo> LazyListInstalledBackendsInitialization()
        {
            if (this._registryHelper == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not load backend infos, registryHelper needed!");
                return null;
            }
            IVCResult<string[]> backendRootKeyNames = this._registryHelper.GetSubKeyNames(VMxBackendConstants.REGISTRY_SUBKEYS_BACKENDS_STR);
            if (!backendRootKeyNames.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "error at read installed backends.");
                return null;
            }
            // null, if registry key does not exist
            string[] backendNames = backendRootKeyNames.Value;
            if (backendNames == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Could not find any installed backends.");
                return null;
            }

            List<VMxBackendInfo> installedBackends = new List<VMxBackendInfo>();
            // Each subkey is examined on its own, so one malformed or non-matching subkey is
            // traced at info level and skipped without stopping the others.
            foreach (string backendCandidate in backendNames)
            {
                VMxBackendInfo backend = GetBackendInfoForSubKeyName(backendCandidate, VMxBackendConstants.REGISTRY_SUBKEYS_BACKENDS_STR);

                if (backend == null)
                    VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "\"{0}\" is no backend", backendCandidate);

                else
                    installedBackends.Add(backend);
            }
            // An empty list is still returned, not null, so callers such as GetInstalledBackends
            // report success with zero entries.
            if (installedBackends.Count < 1)
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "No installed backends found!");
            return installedBackends;
        }

        /// <summary>
        /// Resolves an identity to the cached backend it names. It needs a non-blank family and a
        /// non-null version, and it triggers the registry scan if no query has run yet.
        /// </summary>
        private IVCResult<VMxBackendInfo> GetBackendInfo(IVMxBackendIdentityV1 identity)
        {
            IVCResult<VMxBackendInfo> res = new VCResult<VMxBackendInfo>();
            if (identity == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "identity is null.");
                return res;
            }
            if (string.IsNullOrWhiteSpace(identity.Family) || identity.Version == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "To get the installationpath of a backend, the product family and version must be valid.");
                return res;
            }
            if (this._lazyListInstalledBackends == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Lazy list is not initialized, cannot get backend informations.");
                return res;
            }
            List<VMxBackendInfo> installedBackends = this._lazyListInstalledBackends.Value;
            if (installedBackends == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Could not load information about installed backends, there are no backends installed?");
                return res;
            }

            VMxBackendInfo matchingBackend = null;
            try
            {
                // The family must match exactly (ordinal, case-sensitive ==) and the version must
                // compare equal through CompareTo. If two subkeys describe the same family and
                // version, the one listed first wins.
                matchingBackend = installedBackends.Where((VMxBackendInfo x) => x.Family == identity.Family && x.Version.CompareTo(identity.Version) == 0).FirstOrDefault();
            }
            catch (ArgumentNullException argumentNullException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}", argumentNullException.Message);
                return res;
            }
            if (matchingBackend == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Wrn(), "The path to the backend could not be determined, family=\"{0}\";version=\"{1}\"", identity.Family, identity.Version.ToVersionString);
                return res;
            }
            // Success wraps the shared cached object itself, so the path methods below read fields
            // of the same instance the list holds.
            return new VCResult<VMxBackendInfo>(matchingBackend, true);
        }

        /// <summary>
        /// Returns the Path of the backend found by GetBackendInfo; any failure in that lookup
        /// becomes a default result here with an extra trace.
        /// </summary>
        public IVCResult<string> GetBackendInstallationPath(IVMxBackendIdentityV1 identity)
        {
            IVCResult<string> res = new VCResult<string>();
            IVCResult<VMxBackendInfo> backend = GetBackendInfo(identity);
            if (!backend.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get backend identity");
                return res;
            }

            return new VCResult<string>(backend.Value.Path, true);
        }

        /// <summary>
        /// Same lookup as GetBackendInstallationPath, but returns the template path, which was
        /// built from the base path and "templates".
        /// </summary>
        public IVCResult<string> GetBackendTemplatePath(IVMxBackendIdentityV1 identity)
        {
            IVCResult<string> res = new VCResult<string>();
            IVCResult<VMxBackendInfo> backend = GetBackendInfo(identity);
            if (!backend.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get backend identity");
                return res;
            }

            return new VCResult<string>(backend.Value.TemplatePath, true);
        }
        /// <summary>
        /// Returns a list of all installed backends.
        /// </summary>
        /// <returns>Read-only collection with the identities of the installed backends.</returns>
        public IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> GetInstalledBackends()
        {
            // Returns default results both when the Lazy is missing and when the scan produced
            // null, so callers cannot tell these two cases apart from the result alone.
            IVCResult<ReadOnlyCollection<IVMxBackendIdentityV1>> res = new VCResult<ReadOnlyCollection<IVMxBackendIdentityV1>>();
            if (this._lazyListInstalledBackends == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Lazy list is not initialized, cannot get backend informations.");
                return res;
            }
            List<VMxBackendInfo> backends = this._lazyListInstalledBackends.Value;
            if (backends == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Could not load information about installed backends, there are no backends installed?");
                return res;
            }
            // The identities come from each cached backend's GetIdentity, in the same order as the
            // registry subkeys were listed.
            List<IVMxBackendIdentityV1> list = backends.ConvertAll((VMxBackendInfo x) => x.GetIdentity());
            if (list == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Conversion of BackendInfo failed!");
                return res;
            }
            return new VCResult<ReadOnlyCollection<IVMxBackendIdentityV1>>(new ReadOnlyCollection<IVMxBackendIdentityV1>(list), true);
        }

        /// <summary>
        /// Returns a list of strings of all installed backends.
        /// </summary>
        /// <returns>Read-only collection with DisplayVersion strings.</returns>
        public IVCResult<ReadOnlyCollection<string>> GetInstalledBackendsDisplayVersionStr()
        {
            // Reading Value in the condition runs the registry scan on the first call; the later
            // Value read returns the same cached list.
            IVCResult<ReadOnlyCollection<string>> res = new VCResult<ReadOnlyCollection<string>>();
            if (this._lazyListInstalledBackends == null || this._lazyListInstalledBackends.Value == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Lazy list is not initialized, cannot get backend informations.");
                return res;
            }

            List<string> displayVersions = new List<string>();
            try
            { 
                // The display versions keep the list's order, which matches the order of
                // identities returned by GetInstalledBackends.
                displayVersions = this._lazyListInstalledBackends.Value.ConvertAll((VMxBackendInfo x) => x.DisplayVersion);
                    
            }
            catch (Exception e) when (e is ArgumentNullException || e is System.MemberAccessException || e is System.MissingMemberException || e is System.InvalidOperationException)            	
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "can't convert BackendInfo list: {0}.", e.ToString());
                displayVersions = null;
            }
            if (displayVersions == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not load information about installed backends, there are no backends installed?");
                return res;
            }
            // An empty list still counts as success and is only traced as a warning.
            if (displayVersions.Count() == 0)
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "There are no backends installed?");
            return new VCResult<ReadOnlyCollection<string>>(new ReadOnlyCollection<string>(displayVersions), true);
        }

        /// <summary>
        /// Builds the full path of the main backend config file by joining the install path with
        /// "vmxbackend.xml". It reuses GetBackendInstallationPath, so it fails for the same
        /// identities that method fails for.
        /// </summary>
        public IVCResult<string> GetMainConfigPath(IVMxBackendIdentityV1 id)
        {
            IVCResult<string> path = GetBackendInstallationPath(id);
            if (!path.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Couldnt get installation path for requested backend!");
                return new VCResult<String>();
            }
            // The path helper is checked only after the install path lookup, which already needs a
            // resolved backend.
            if (this._pathHelper == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access path helper!");
                return new VCResult<String>();
            }
            ISUResult<string> configFile = this._pathHelper.Combine(path.Value, "vmxbackend.xml");
            if (!configFile.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't get path to main config file.");
                return new VCResult<String>();
            }

            // Succeeded is known to be true at this point, because the failing case returned
            // above.
            return new VCResult<String>(configFile.Value, configFile.Succeeded);
        }

        /// <summary>
        /// Maps a display version string back to the identity of the first backend whose
        /// DisplayVersion matches exactly (ordinal, case-sensitive). A string that matches nothing
        /// returns a default result without a trace, unlike the null-input and no-list cases.
        /// </summary>
        public IVCResult<IVMxBackendIdentityV1> GetInstalledBackendVersion(string displayVersion)
        {
            if(displayVersion == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "given version is null!");
                return new VCResult<IVMxBackendIdentityV1>();
            }

            if(this._lazyListInstalledBackends == null || this._lazyListInstalledBackends.Value == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "backend list is null!");
                return new VCResult<IVMxBackendIdentityV1>();
            }

            // The match is on display text only, so two backends with the same display version
            // resolve to the first one listed.
            IMWBackendInfo matchingBackend = this._lazyListInstalledBackends.Value.FirstOrDefault((VMxBackendInfo x) => x.DisplayVersion == displayVersion);
            if (matchingBackend != null)
            {
                return new VCResult<IVMxBackendIdentityV1>(matchingBackend.GetIdentity(), true);
            }

            return new VCResult<IVMxBackendIdentityV1>();
        }

        /// <summary>
        /// The reverse of GetInstalledBackendVersion: it finds the display version for an identity,
        /// but matches on the version string alone.
        /// </summary>
        public IVCResult<string> GetInstalledBackendDisplayVersion(IVMxBackendIdentityV1 backendIdentity)
        {
            if (backendIdentity == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "given backend identity is null!");
                return new VCResult<string>();
            }

            if (this._lazyListInstalledBackends == null || this._lazyListInstalledBackends.Value == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "backend list is null!");
                return new VCResult<string>();
            }

            // The family is not compared here, unlike GetBackendInfo. If two families share a
            // version string, the first backend listed supplies the display version, e.g. family A
            // 1.0 and family B 1.0 both return A's display version if A was listed first.
            IMWBackendInfo matchingBackend = this._lazyListInstalledBackends.Value.FirstOrDefault((VMxBackendInfo x) => x.Version.ToVersionString == backendIdentity.Version.ToVersionString);
            if (matchingBackend != null)
            {
                return new VCResult<string>(matchingBackend.DisplayVersion, true);
            }

            // No match gives a default result without a trace, the same as
            // GetInstalledBackendVersion.
            return new VCResult<string>();
        }
    }
}
