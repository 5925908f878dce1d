namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// One project template (.vcp) of a backend. On the wire it is a VMxVCPInfo (data contract
    /// "IVMxVCPInfo").
    /// </summary>
    public interface IVMxVCPInfoV1
    {
        /// <summary>
        /// File name of the template, without folder.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Folder that holds the template.
        /// </summary>
        string Directory { get; }

        /// <summary>
        /// Backend family of the template.
        /// </summary>
        string Family { get; }

        /// <summary>
        /// Display version of the backend.
        /// </summary>
        string DisplayVersion { get; }
    }
}
