using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.Collections.Generic;
using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Service interface for project access.
    /// </summary>
    public class VMxProjectServiceImpl : IMWProjectService, IVMxProjectServiceV1, IVMxEventListener, IMWProjectServiceCallbackProvider
    {
        #region ctors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serviceProvider">service provider.</param>
        /// <param name="suDirectory">SUDirectory component.</param>
        /// <param name="suPath">SUPath comp.</param>
        public VMxProjectServiceImpl(IMWServiceProvider serviceProvider, ISUDirectory suDirectory, ISUPath suPath)
        {
            _serviceProvider = serviceProvider;
            _suDirectory = suDirectory;
            _suPath = suPath;
            _vmxFileLocker = new VMxFileLocker();
            // An empty string, not null, means that no project is open. HasProjectFile depends on
            // this.
            _projectFile = string.Empty;
            _vcpHelper = new VMxVCPHelper();
            // The project state gets this instance, so it is built last, after every field it
            // might read has been set.
            ProjectState = new MWProjectState(this);
        }
        #endregion ctors

        #region IMWProjectService
        /// <summary>
        /// Project state
        /// </summary>
        public IMWProjectState ProjectState { get; private set; }

        /// <summary>
        /// Vmx Project service callback
        /// </summary>
        public IVMxProjectServiceCallbackV1 ProjectServiceCallback { get; private set; }

        /// <summary>
        /// Get backend identity from backend vcp file
        /// </summary>
        /// <param name="vcpFilePath">backend vcp file path</param>
        /// <returns>Vcp backend identity</returns>
        public IVCResult<IVMxBackendIdentityV1> GetVcpVersion(string vcpFilePath)
        {
            if (null == _vcpHelper)
            { 
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP access service!");
                return new VCResult<IVMxBackendIdentityV1>();
            }

            // Whitespace-only paths are rejected like null or empty ones. The caller then gets the
            // failed default result.
            if (string.IsNullOrWhiteSpace(vcpFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP file!");
                return new VCResult<IVMxBackendIdentityV1>();
            }

            return _vcpHelper.GetBackendIdentityFromVCP(vcpFilePath);
        }

        /// <summary>
        /// Write backend identity into vcp
        /// </summary>
        /// <param name="vcpFilePath">vcp fle path</param>
        /// <param name="backendId">backend identity</param>
        public bool SetVcpVersion(string vcpFilePath, IVMxBackendIdentityV1 backendId)
        {
            if (null == _vcpHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP access service!");
                return false;
            }

            // The same path rule as the getters applies. A null backendId is not checked here and
            // goes to the helper unchanged.
            if (string.IsNullOrWhiteSpace(vcpFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP file!");
                return false;
            }

            return _vcpHelper.WriteBackendIdentityToVCP(vcpFilePath, backendId);
        }

        /// <summary>
        /// Get VMx version from vcp file
        /// </summary>
        /// <param name="vcpFilePath">vcp file path</param>
        /// <returns>vmx version</returns>
        public IVCResult<string> GetVcpDisplayVersion(string vcpFilePath)
        {
            if (null == _vcpHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP access service!");
                return new VCResult<string>();
            }

            if (string.IsNullOrWhiteSpace(vcpFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP file!");
                return new VCResult<string>();
            }

            return _vcpHelper.GetDisplayVersionFromVCP(vcpFilePath);
        }

        /// <summary>
        /// write display version into vcp file
        /// </summary>
        /// <param name="vcpFilePath">vcp file path</param>
        /// <param name="displayVersion">display version should be written</param>
        public bool SetVcpDisplayVersion(string vcpFilePath, string displayVersion)
        {
            if (null == _vcpHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP access service!");
                return false;
            }

            if (string.IsNullOrWhiteSpace(vcpFilePath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access VCP file!");
                return false;
            }

            return _vcpHelper.WriteDisplayVersionToVCP(vcpFilePath, displayVersion);
        }

        /// <summary>
        /// Checks if has project file.
        /// </summary>
        /// <returns>True if a project file opened.</returns>
        public bool HasProjectFile()
        {
            // Both null and empty count as "no project", so the empty value set in the constructor
            // and in CloseProject reads as closed.
            return !string.IsNullOrEmpty(_projectFile);
        }

        /// <summary>
        /// Determines whether project file readonly or not
        /// </summary>
        /// <returns>True if it's readonly</returns>
        public bool IsReadOnly()
        {
            // This is called with whatever _projectFile holds, including an empty path when no
            // project is open.
            return new SUFileHelper(_projectFile, false).IsReadOnly();
        }

        /// <summary>
        /// Open project.
        /// </summary>
        /// <param name="projectFile">project file.</param>
        /// <returns>True if project opened successful.</returns>
        public bool OpenProject(string projectFile)
        {
            if (!IsValidProjectFile(projectFile))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "could not open project: {0}!", projectFile);
                return false;
            }

            // An already open project must close first. If that close fails, the new file is not
            // taken over and the current path stays as it was.
            if (HasProjectFile() && !CloseProject())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Failed to close current project!");
                return false;
            }

            // The path is stored before the opening event and the lock, because LockProjectFile
            // reads _projectFile. Subscribers to ProjectOpeningStarted can already query the new
            // path.
            _projectFile = projectFile;

            SendEvent(VMxEventTypeEnum.ProjectOpeningStarted);

            // When locking fails, the path is cleared again, so no project counts as open.
            if (!LockProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "LockProjectFile failed!");
                _projectFile = string.Empty;
                return false;
            }
            VMxBTracer.Text(SLBTraceLevelProvider.Inf, "Project {0} opened successful", _projectFile);

            return true;
        }

        /// <summary>
        /// Close project.
        /// </summary>
        /// <returns>True if project closed successful.</returns>
        public bool CloseProject()
        {
            if (!HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn, "No Project loaded!");
                return true;
            }

            // ProjectClosingStarted goes out while _projectFile still holds the old path.
            // ProjectClosingCompleted is sent only after a successful unlock.
            SendEvent(VMxEventTypeEnum.ProjectClosingStarted);
            string closedProjectFile = _projectFile;
            // The path is cleared and the state marked clean before the unlock is tried, so from
            // here on HasProjectFile reports false even when the unlock below fails and this
            // method returns false.
            _projectFile = string.Empty;
            ProjectState.MarkAsClean();

            if (!UnlockProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "UnlockProjectFile failed!");
                return false;
            }

            // When the unlock fails this event is never sent, so listeners see a start without a
            // completion.
            SendEvent(VMxEventTypeEnum.ProjectClosingCompleted);

            VMxBTracer.Text(SLBTraceLevelProvider.Inf, "Project {0} closed successful", closedProjectFile);

            return true;
        }

        /// <summary>
        /// Determines whether the specified project file is valid.
        /// </summary>
        /// <param name="projectFile">project file to check.</param>
        /// <returns>
        /// <c>True</c> if file is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidProjectFile(string projectFile)
        {
            // Existence is checked first so that the storage validator only ever sees paths that
            // exist.
            if (!new SUFileHelper(projectFile, false).Exists())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "File {0} does not exist!", projectFile);
                return false;
            }

            // validate project file
            IMWStorageValidator storageValidator = new VMxStorageValidator();
            // A new validator is made on every call, so no state carries over between checks.
            if (!storageValidator.ValidateFile(projectFile))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "ValidateFile {0} failed!", projectFile);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get Virtual Machine Display Version. Subset of version (with two dots)
        /// </summary>
        /// <param name="version">Version dependency</param>
        /// <returns> display version string. will look like [_V]_M.m.s</returns>
        public IVCResult<string> GetDisplayVersion(IVMxVersionV1 version)
        {
            IMWDisplayVersion iMWDisplayVersion = new MWDisplayVersion();
            if (!iMWDisplayVersion.SetVersion(version))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't set version to display version!");
                return new VCResult<string>();
            }
            // Results built with the parameterless constructor stand for failure throughout this
            // class. Here true marks success, with the formatted version string as the value.
            return new VCResult<string>(iMWDisplayVersion.ToVersionString, true);
        }

        #endregion IMWProjectService

        #region helper methods

        /// <summary>
        /// Locks the project file.
        /// </summary>
        /// <returns>True if project file locked.</returns>
        private bool LockProjectFile()
        {
            // The locker is given the current _projectFile. The path must therefore be set before
            // this is called.
            if (!_vmxFileLocker.Lock(_projectFile, true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't lock project file!");
                return false;
            }
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf, "Project file locked.");
            return true;
        }

        /// <summary>
        /// Unlocks the project file.
        /// </summary>
        /// <returns>True if the project file unlocked.</returns>
        private bool UnlockProjectFile()
        {
            // Unlock takes no path, so it releases whatever the locker last locked, whichever
            // project that was.
            if (!_vmxFileLocker.Unlock())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't unlock project file!");
                return false;
            }
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf, "Project file unlocked.");
            return true;
        }

        /// <summary>
        /// Sends the event.
        /// </summary>
        /// <param name="vcEvent">vc event to send.</param>
        private void SendEvent(VMxEventTypeEnum vcEvent)
        {
            // SendEvent fails quietly: a missing provider or event service is traced, and the
            // caller goes on as if the event had been sent.
            if (null == _serviceProvider?.EventService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Cannot access service!");
                return;
            }

            _serviceProvider.EventService.SendEvent(vcEvent);
        }

        #endregion helper methods

        #region IClientEventReceiver

        /// <summary>
        /// Called when [vc event].
        /// </summary>
        /// <param name="sender">sender of event.</param>
        /// <param name="args">event args.</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (null == args || null == args.Event)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.SimulationRunning:
                    // The file lock is released while a simulation runs and taken again on
                    // SimulationCreated. An unlock failure only skips the rest of this case.
                    if (!UnlockProjectFile())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err, "UnlockProjectFile failed!");
                        return;
                    }
                    break;

                case VMxEventTypeEnum.SimulationCreated:
                    // A lock failure here is only traced. The project state is still marked clean
                    // below.
                    if (!LockProjectFile())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err, "LockProjectFile failed!");
                    }

                    // Creating the simulation counts as a point with no unsaved changes, so the
                    // dirty flag resets whether or not the lock succeeded.
                    ProjectState.MarkAsClean();
                    break;

                case VMxEventTypeEnum.BuildSimulationStarted:
                    // A build needs the file unlocked. BuildSimulationFinished re-locks it
                    // afterwards.
                    if (!UnlockProjectFile())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err, "UnlockProjectFile failed!");
                        return;
                    }
                    break;

                case VMxEventTypeEnum.BuildSimulationFinished:
                    // This re-locks the path held in _projectFile when the build finishes. A
                    // failure is traced and not reported further.
                    if (!LockProjectFile())
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Err, "LockProjectFile failed!");
                    }
                    break;

                // Any other event type leaves the lock and the project state unchanged.
                default:
                    break;
            }
        }

        #endregion IClientEventReceiver

        #region create new project

        /// <summary>
        /// Create new project
        /// </summary>
        /// <param name="vcpFilePath">vcp file path for new project</param>
        /// <param name="backendId">backend identity, version/svn/md5</param>
        /// <param name="displayVersion">version string should be shown to end user</param>
        /// <returns>True if create project successfully</returns>
        public bool CreateNewProject(string vcpFilePath,IVMxBackendIdentityV1 backendId,string displayVersion)
        {
            // The processor is handed this service and the fixed project template path from
            // VMxPathHelper. Any failure inside it is reported only as false.
            VMxCreateProjectCommandProcessor processor = new VMxCreateProjectCommandProcessor(this, vcpFilePath, backendId, VMxPathHelper.GetProjectTemplateFilePath(), displayVersion);

            if (!processor.Execute())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Execute create project processor failed!");
                return false;
            }
            return true;
        }
        #endregion create new project

        #region IO simulation data

        /// <summary>
        /// Read IO simulation data
        /// </summary>
        /// <param name="vcpFilePath">vcp file include backend VcpStorage</param>
        /// <param name="ioSimStorage">IO simulation storage path</param>
        /// <param name="ioSimDataStream">IO simulation data stream path</param>
        /// <returns>IO simulation data as string</returns>
        public IVCResult<string> ReadIOSimulationData(string vcpFilePath, string ioSimStorage, string ioSimDataStream)
        {
            if (null == _vcpHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Cannot access vcp!");
                return new VCResult<string>();
            }

            // The path arguments are passed through without the empty-path check used by the
            // version methods.
            return _vcpHelper.GetSVCCSubDataFromVCP(vcpFilePath, ioSimStorage, ioSimDataStream);
        }

        /// <summary>
        /// Write IO simulation data
        /// </summary>
        /// <param name="vcpFilePath">vcp file include backend VcpStorage</param>
        /// <param name="ioSimStorage">IO simulation storage path</param>
        /// <param name="ioSimDataStream">IO simulation data stream path</param>
        /// <param name="ioSimulationData">IO simulation data as string</param>
        /// <returns>True if write successfully</returns>
        public bool WriteIOSimulationData(string vcpFilePath, string ioSimStorage, string ioSimDataStream, string ioSimulationData)
        {
            if (null == _vcpHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Cannot access vcp!");
                return false;
            }

            // As with reading, no path argument is checked here. Validation is left to the helper.
            return _vcpHelper.WriteSVCCSubDataToVCP(vcpFilePath, ioSimStorage, ioSimDataStream, ioSimulationData);
        }

        #endregion IO simulation data

        #region IMWProjectService

        /// <summary>
        /// Gets the project file path.
        /// </summary>
        /// <returns>project file path</returns>
        public string GetProjectFilePath()
        {
            return _projectFile;
        }

        /// <summary>
        /// This method sets the project dirty state to true.
        /// </summary>
        public void MarkProjectAsDirty()
        {
            ProjectState.MarkAsDirty();
        }

        /// <summary>
        /// This method return the state of the project.
        /// </summary>
        /// <returns>
        /// True if the project has dirty sub modules
        /// </returns>
        public bool IsProjectDirty()
        {
            return ProjectState.IsDirty();
        }

        #endregion

        #region IMWProjectServiceCallbackProvider

        /// <summary>
        /// Subscribe
        /// </summary>
        public void Subscribe()
        {
            if (null == OperationContext.Current)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Cannot access OperationContext.");
                return;
            }

            // Only one callback channel is held. A second Subscribe replaces the first
            // subscriber's channel.
            ProjectServiceCallback = OperationContext.Current.GetCallbackChannel<IVMxProjectServiceCallbackV1>();
            if (null == ProjectServiceCallback)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Someone subscribed but couldn't get callback channel");
                return;
            }
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public void Unsubscribe()
        {
            if (null == ProjectServiceCallback)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn, "Someone unsubscribed but there isn't anyone subscribed in the first place");
                return;
            }
            // Unsubscribe does not check which client is calling. Any caller clears the single
            // stored callback.
            ProjectServiceCallback = null;
        }

        #endregion

        #region get all project templates of a backend

        /// <summary>
        /// Get all project templates of a backend
        /// </summary>
        /// <param name="displayBackendVersion">display backend version</param>
        /// <returns>all project templates of a backend</returns>
        public IVCResult<List<IVMxVCPInfoV1>> GetAllTemplatesOfBackend(string displayBackendVersion)
        {
            // This failed, empty result is returned on every early exit. Only the final return
            // reports success.
            IVCResult<List<IVMxVCPInfoV1>> result = new VCResult<List<IVMxVCPInfoV1>>();
            if (string.IsNullOrEmpty(displayBackendVersion))
            {
                SLBTracer.Text(SLBTraceLevelProvider.Err, "Invalid string value!");
                return result;
            }

            if (null == _serviceProvider)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access service provider");
                return result;
            }
            if (null == _serviceProvider.BackendService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access backend service");
                return result;
            }
            if (null == _serviceProvider.BackendServiceProvider)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access backend service provider");
                return result;
            }
            IVCResult<string> backendPathResult = _serviceProvider.BackendService.GetBackendTemplatePath(displayBackendVersion);
            if (backendPathResult.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't get backend template path");
                return result;
            }
            if (null == _suDirectory)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't get vc directory");
                return result;
            }
            if (null == _suPath)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't get vc path");
                return result;
            }

            // Only .vcp files directly inside the template folder are listed. Subfolders are not
            // searched.
            ISUResult<string[]> files = _suDirectory.GetFiles(backendPathResult.Value, "*.vcp", System.IO.SearchOption.TopDirectoryOnly);

            if (files.Succeeded == false)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Could not get files");
                return result;
            }

            // This list is only returned on success. A folder with no .vcp files gives a
            // successful result with an empty list.
            List<IVMxVCPInfoV1> projectTemplates = new List<IVMxVCPInfoV1>();
            if (null == _vcpHelper)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Could not get vcp helper");
                return result;
            }
            // A file whose directory, name or backend identity can't be read is skipped with a
            // trace. One bad template does not fail the whole listing.
            foreach (string filePath in files.Value)
            {
                ISUResult<string> directoryResult = _suPath.GetDirectoryName(filePath);
                if (directoryResult.Succeeded == false)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Could not get file name");
                    continue;
                }
                ISUResult<string> fileResult = _suPath.GetFileName(filePath);
                if (fileResult.Succeeded == false)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Could not get directory");
                    continue;
                }
                IVCResult<IVMxBackendIdentityV1> backendIdentityResult = _vcpHelper.GetBackendIdentityFromVCP(filePath);
                if (backendIdentityResult.Succeeded == false)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Could not get backend identity");
                    continue;
                }
                // Each entry keeps the display version that was asked for, not a version read from
                // the file. Only the family comes from the file's backend identity.
                VMxVCPInfo vcpInfo = new VMxVCPInfo(fileResult.Value, directoryResult.Value, backendIdentityResult.Value.Family, displayBackendVersion);
                projectTemplates.Add(vcpInfo);
            }
            // Success is reported even when every file was skipped, so callers get an empty list
            // rather than a failure.
            return new VCResult<List<IVMxVCPInfoV1>>(projectTemplates, true);
        }
        #endregion

        #region Private members

        /// <summary>
        /// Service provider.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// SU directory.
        /// </summary>
        private readonly ISUDirectory _suDirectory;

        /// <summary>
        /// SU path.
        /// </summary>
        private readonly ISUPath _suPath;

        /// <summary>
        /// File locker.
        /// </summary>
        private readonly VMxFileLocker _vmxFileLocker;

        /// <summary>
        /// Vmx vcp helper component
        /// </summary>
        private readonly IMWVCPHelper _vcpHelper;

        /// <summary>
        /// project file
        /// </summary>
        private string _projectFile;

        #endregion
    }
}
