using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the project service: the open project file and its state.
    /// </summary>
    public interface IMWProjectService
    {
        /// <summary>
        /// Dirty flag of the open project.
        /// </summary>
        IMWProjectState ProjectState { get; }

        /// <summary>
        /// Backend identity stored in the given project file.
        /// </summary>
        IVCResult<IVMxBackendIdentityV1> GetVcpVersion(string vcpFilePath);

        /// <summary>
        /// Writes the backend identity into the given project file.
        /// </summary>
        bool SetVcpVersion(string vcpFilePath, IVMxBackendIdentityV1 backendId);

        /// <summary>
        /// Display version stored in the given project file.
        /// </summary>
        IVCResult<string> GetVcpDisplayVersion(string vcpFilePath);

        /// <summary>
        /// Writes the display version into the given project file.
        /// </summary>
        bool SetVcpDisplayVersion(string vcpFilePath, string displayVersion);

        /// <summary>
        /// True while a project file is open.
        /// </summary>
        bool HasProjectFile();

        /// <summary>
        /// Opens the given project file.
        /// </summary>
        bool OpenProject(string projectFile);

        /// <summary>
        /// Closes the open project file.
        /// </summary>
        bool CloseProject();

        /// <summary>
        /// True if the given file is a valid project file.
        /// </summary>
        bool IsValidProjectFile(string projectFile);

        /// <summary>
        /// Creates a new project file from the template of the given backend.
        /// </summary>
        bool CreateNewProject(string vcpFilePath, IVMxBackendIdentityV1 backendId, string displayVersion);

        /// <summary>
        /// Path of the open project file.
        /// </summary>
        string GetProjectFilePath();
    }
}
