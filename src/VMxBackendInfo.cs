/*
 * Describes one installed backend by its family, version, display version text, installation path
 * and template path. The internal constructor stores the values as given, and they cannot be
 * changed from outside the class afterwards. IsValid reports whether the fields needed to use the
 * backend are filled, and GetIdentity reduces it to the family and version pair.
 */
using System;
using System.IO;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxBackendInfo : IMWBackendInfo
    {
        /// <summary>
        /// Backend family
        /// </summary>
        public string Family { get; private set; }
        /// <summary>
        /// Kept as text beside Version and not checked by IsValid.
        /// </summary>
        public string DisplayVersion { get; private set; }

        /// <summary>
        /// Backend version
        /// </summary>
        public IVMxVersionV1 Version { get; private set; }

        /// <summary>
        /// Backend installation path
        /// </summary>
        internal string Path { get; private set; }

        /// <summary>
        /// Path to backend template
        /// </summary>
        internal string TemplatePath { get; private set; } 

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="family"></param>
        /// <param name="version"></param>
        /// <param name="path"></param>
        /// <param name="templatePath"></param>
        internal VMxBackendInfo(string family, IVMxVersionV1 version, string displayVersion, string path, string templatePath)
        {
            Family = family;
            Version = version;
            DisplayVersion = displayVersion;
            Path = path;
            TemplatePath = templatePath;
        }

        public bool IsValid()
        {
            // DisplayVersion and TemplatePath may be empty or null and the instance still counts
            // as valid, while a Family of only spaces does not.
            return !(string.IsNullOrWhiteSpace(Family) || string.IsNullOrWhiteSpace(Path) || Version == null);
        }

        /// <summary>
        /// Builds a new identity on each call, passing on the same Version reference.
        /// </summary>
        public IVMxBackendIdentityV1 GetIdentity() 
        {
            return new VMxBackendIdentity(Family, Version);
        }
    }
}
