using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// One project template (.vcp) of a backend, as listed for the front end by
    /// GetAllTemplatesOfBackend: where the file is and which backend it belongs to.
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxVCPInfo")]
    public class VMxVCPInfo : IVMxVCPInfoV1
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VMxVCPInfo"/> class.
        /// </summary>
        /// <param name="fileName">File name of the template, without folder</param>
        /// <param name="directory">Folder that holds the template</param>
        /// <param name="family">Backend family read from the template</param>
        /// <param name="displayVersion">Display version of the backend the template was listed for</param>
        public VMxVCPInfo(string fileName, string directory, string family, string displayVersion)
        {
            FileName = fileName;
            Directory = directory;
            Family = family;
            DisplayVersion = displayVersion;
        }

        /// <summary>
        /// Gets the file name of the template, without folder.
        /// </summary>
        [DataMember]
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the folder that holds the template.
        /// </summary>
        [DataMember]
        public string Directory { get; private set; }

        /// <summary>
        /// Gets the backend family of the template.
        /// </summary>
        [DataMember]
        public string Family { get; private set; }

        /// <summary>
        /// Gets the display version of the backend.
        /// </summary>
        [DataMember]
        public string DisplayVersion { get; private set; }
    }
}
