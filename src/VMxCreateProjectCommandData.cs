using System.Globalization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Data which are needed to create a project.
    /// </summary>
    internal class VMxCreateProjectCommandData
    {
        /// <summary>
        /// Path to the project file (to be created)
        /// </summary>
        public string ProjectFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Backend identity
        /// </summary>
        public IVMxBackendIdentityV1 BackendIdentity
        {
            get;
            set;
        }

        /// <summary>
        /// Template file path
        /// </summary>
        public string TemplateFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// User facing version of the backend
        /// </summary>
        public string DisplayVersion
        {
            get;
            set;
        }

        /// <summary>
        /// BackendIdentity is dereferenced without a check, so calling this while it is null
        /// throws.
        /// </summary>
        public override string ToString()
        {
            // The invariant culture keeps the trace text the same on every machine locale.
            return string.Format(CultureInfo.InvariantCulture, 
                "VMxCreateProjectCommandData: ProjectFilePath={0},TemplateFilePath={1} , BackendIdentity=[Family={2}, Version={3}]", 
                ProjectFilePath, TemplateFilePath, BackendIdentity.Family, BackendIdentity.Version);
        }
    }
}
