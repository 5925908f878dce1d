using System.Collections.Generic;
using System.ServiceModel;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// WCF contract of the project service (VMxProjectService): the project file, its backend
    /// identity and display version, IO simulation data, templates and the dirty flag.
    /// Identities travel as VMxBackendIdentity holding a VMxVersion, templates as VMxVCPInfo,
    /// results as VCResult.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IVMxProjectServiceCallbackV1))]
    [ServiceKnownType(typeof(VMxBackendIdentity))]
    [ServiceKnownType(typeof(VMxVersion))]
    [ServiceKnownType(typeof(VMxVCPInfo))]
    [ServiceKnownType(typeof(List<IVMxVCPInfoV1>))]
    [ServiceKnownType(typeof(VCResult<string>))]
    [ServiceKnownType(typeof(VCResult<IVMxBackendIdentityV1>))]
    [ServiceKnownType(typeof(VCResult<List<IVMxVCPInfoV1>>))]
    public interface IVMxProjectServiceV1
    {
        /// <summary>
        /// Backend identity written in the project file.
        /// </summary>
        [OperationContract]
        IVCResult<IVMxBackendIdentityV1> GetVcpVersion(string vcpFilePath);

        /// <summary>
        /// Writes the backend identity into the project file.
        /// </summary>
        [OperationContract]
        bool SetVcpVersion(string vcpFilePath, IVMxBackendIdentityV1 backendId);

        /// <summary>
        /// Display version written in the project file.
        /// </summary>
        [OperationContract]
        IVCResult<string> GetVcpDisplayVersion(string vcpFilePath);

        /// <summary>
        /// Writes the display version into the project file.
        /// </summary>
        [OperationContract]
        bool SetVcpDisplayVersion(string vcpFilePath, string displayVersion);

        /// <summary>
        /// True while a project file is open.
        /// </summary>
        [OperationContract]
        bool HasProjectFile();

        /// <summary>
        /// True if the open project is read-only.
        /// </summary>
        [OperationContract]
        bool IsReadOnly();

        /// <summary>
        /// Opens the project file.
        /// </summary>
        [OperationContract]
        bool OpenProject(string projectFile);

        /// <summary>
        /// Closes the open project.
        /// </summary>
        [OperationContract]
        bool CloseProject();

        /// <summary>
        /// True if the file is a valid project file.
        /// </summary>
        [OperationContract]
        bool IsValidProjectFile(string projectFile);

        /// <summary>
        /// Display version of a backend version (master version and CPU version).
        /// </summary>
        [OperationContract]
        IVCResult<string> GetDisplayVersion(IVMxVersionV1 version);

        /// <summary>
        /// Creates a project file for the backend and display version.
        /// </summary>
        [OperationContract]
        bool CreateNewProject(string vcpFilePath, IVMxBackendIdentityV1 backendId, string displayVersion);

        /// <summary>
        /// Reads the IO simulation data stream of the project file.
        /// </summary>
        [OperationContract]
        IVCResult<string> ReadIOSimulationData(string vcpFilePath, string ioSimStorage, string ioSimDataStream);

        /// <summary>
        /// Writes the IO simulation data stream of the project file.
        /// </summary>
        [OperationContract]
        bool WriteIOSimulationData(string vcpFilePath, string ioSimStorage, string ioSimDataStream, string ioSimulationData);

        /// <summary>
        /// Path of the open project file; empty if none.
        /// </summary>
        [OperationContract]
        string GetProjectFilePath();

        /// <summary>
        /// Marks the project as changed.
        /// </summary>
        [OperationContract]
        void MarkProjectAsDirty();

        /// <summary>
        /// True if the project has unsaved changes.
        /// </summary>
        [OperationContract]
        bool IsProjectDirty();

        /// <summary>
        /// Takes the caller's callback channel.
        /// </summary>
        [OperationContract]
        void Subscribe();

        /// <summary>
        /// Drops the callback channel.
        /// </summary>
        [OperationContract]
        void Unsubscribe();

        /// <summary>
        /// Project templates of the backend with the given display version.
        /// </summary>
        [OperationContract]
        IVCResult<List<IVMxVCPInfoV1>> GetAllTemplatesOfBackend(string displayBackendVersion);
    }
}
