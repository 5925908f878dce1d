using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Domain;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// implements project service interface and calls the methods in the _projectServiceImpl implementation
    /// </summary>
    [ServiceBehavior(IgnoreExtensionDataObject = true, InstanceContextMode = InstanceContextMode.Single,
                         ConcurrencyMode = ConcurrencyMode.Reentrant,
                         IncludeExceptionDetailInFaults = true,
                         UseSynchronizationContext = false)]
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class VMxProjectService : IMWProjectService, IVMxProjectServiceV1, IVMxEventListener
    {
        /// <summary>
        /// Reference to the service implementation
        /// </summary>
        private readonly VMxProjectServiceImpl _projectServiceImpl = null;

        /// <summary>
        /// Provide access to the project state
        /// </summary>
        public IMWProjectState ProjectState
        {
            get
            {
                // Unlike the other members, this one returns null when there is no implementation,
                // so callers of ProjectState must handle a null state.
                if (null == _projectServiceImpl)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                    return null;
                }
                return _projectServiceImpl.ProjectState;
            }
        }


        /// <summary>
        /// Ownership of the file system and path objects passes to the implementation, which is
        /// expected to dispose of them, so this class must not dispose of them itself.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "objects are disposed inside impl!")]
        public VMxProjectService(IMWServiceProvider serviceProvider)
        {

            ISUDirectory vcFileSystem = new SUDirectory();
            if (null == vcFileSystem)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access vc directory!");
                return;
            }

            ISUPath path = new SUPath();
            if (null == path)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access path!");
                return;
            }

            // This is the only place the field is assigned. If either early return above is taken,
            // it stays null for the whole life of the service, and every member falls back to its
            // logged default.
            _projectServiceImpl = new VMxProjectServiceImpl(serviceProvider, vcFileSystem, path);
        }

        /// <summary>
        /// Gets the VC project backend version from project file
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "4xx directory structure!")]
        public IVCResult<IVMxBackendIdentityV1> GetVcpVersion(string vcpFilePath)
        {
            // With no implementation, an empty VCResult is returned. Callers should go by the
            // result's own state rather than expect a version.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ProjectServiceImpl!");
                return new VCResult<IVMxBackendIdentityV1>();
            }
            return _projectServiceImpl.GetVcpVersion(vcpFilePath);
        }

        /// <summary>
        /// Sets the VC project backend version to project file
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "4xx directory structure!")]
        public bool SetVcpVersion(string vcpFilePath, IVMxBackendIdentityV1 backendId)
        {
            // A false here cannot be told apart from a failed write by the implementation; only
            // the trace entry shows the difference.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ProjectServiceImpl!");
                return false;
            }
            return _projectServiceImpl.SetVcpVersion(vcpFilePath, backendId);
        }

        /// <summary>
        /// Gets the VC project display version from project file
        /// </summary>
        /// <param name="vcpFilePath"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "4xx directory structure!")]
        public IVCResult<string> GetVcpDisplayVersion(string vcpFilePath)
        {
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ProjectServiceImpl!");
                return new VCResult<string>();
            }
            return _projectServiceImpl.GetVcpDisplayVersion(vcpFilePath);
        }

        /// <summary>
        /// Sets the VC project display version to project file
        /// </summary>
        /// <param name="vcpFilePath"></param>
        /// <param name="displayVersion"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification = "4xx directory structure!")]
        public bool SetVcpDisplayVersion(string vcpFilePath, string displayVersion)
        {
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access ProjectServiceImpl!");
                return false;
            }
            return _projectServiceImpl.SetVcpDisplayVersion(vcpFilePath, displayVersion);
        }

        /// <summary>
        /// Checks if the VC project file is available
        /// </summary>
        public bool HasProjectFile()
        {
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.HasProjectFile();
        }

        /// <summary>
        /// Checks if the given project is read-only
        /// </summary>
        /// <returns></returns>
        public bool IsReadOnly()
        {
            // The fallback of false reports the project as writable even though nothing could be
            // checked.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.IsReadOnly();
        }

        /// <summary>
        /// Open a project with a file name
        /// </summary>
        /// <param name="projectFile"></param>
        /// <returns></returns>
        public bool OpenProject(string projectFile)
        {
            // Opening fails with false, not an exception, so the caller must check the return
            // value.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.OpenProject(projectFile);
        }

        /// <summary>
        /// Close the project
        /// </summary>
        /// <returns></returns>
        public bool CloseProject()
        {
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.CloseProject();
        }

        /// <summary>
        /// Check if the file project file is valid
        /// </summary>
        /// <param name="projectFile"></param>
        /// <returns></returns>
        public bool IsValidProjectFile(string projectFile)
        {
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.IsValidProjectFile(projectFile);
        }

        /// <summary>
        /// MW event helper
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // Without an implementation, the event is only traced and is not passed on, so
            // listeners behind the implementation never see it.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return;
            }
            _projectServiceImpl.OnVCEvent(sender, args);
        }

        /// <summary>
        /// Give the VMx backend version, this function will return the combination of master version and CPU version, 
        /// for example master version equals to AX.0.0.8.1 and CPU version equals to 4.4.11, then the final version is AX.0.0.8.1_4.4.11
        /// </summary>
        public IVCResult<string> GetDisplayVersion(IVMxVersionV1 version)
        {
            // The combined master and CPU version comes only from the implementation; this wrapper
            // adds nothing to the string and yields an empty result when the implementation is
            // missing.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return new VCResult<string>();
            }
            return _projectServiceImpl.GetDisplayVersion(version);
        }

        /// <summary>
        /// Create a new project with given backend ID and display version and save it as the given file path
        /// </summary>
        /// <param name="backendId"></param>
        /// <param name="displayVersion"></param>
        public bool CreateNewProject(string vcpFilePath, IVMxBackendIdentityV1 backendId, string displayVersion)
        {
            // No project file is created on this path; the caller gets false and the target file
            // path is left untouched.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.CreateNewProject(vcpFilePath, backendId, displayVersion);
        }

        /// <summary>
        /// Read IO simulation data automatically by the version written in the project file
        /// </summary>
        public IVCResult<string> ReadIOSimulationData(string vcpFilePath, string ioSimStorage, string ioSimDataStream)
        {
            // The storage and stream names are passed through unchanged; choosing the
            // version-specific format is left to the implementation.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return new VCResult<string>();
            }
            return _projectServiceImpl.ReadIOSimulationData(vcpFilePath, ioSimStorage, ioSimDataStream);
        }

        /// <summary>
        /// Write IO simulation data 
        /// </summary>
        public bool WriteIOSimulationData(string vcpFilePath, string ioSimStorage, string ioSimDataStream, string ioSimulationData)
        {
            // As with the other setters, false stands for both "not written" and "no
            // implementation".
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.WriteIOSimulationData(vcpFilePath, ioSimStorage, ioSimDataStream, ioSimulationData);
        }

        /// <summary>
        /// Returns the vcp file path
        /// </summary>
        /// <returns></returns>
        public string GetProjectFilePath()
        {
            // An empty string, not null, marks that no path is available, so callers can test with
            // string.IsNullOrEmpty.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return string.Empty;
            }
            return _projectServiceImpl.GetProjectFilePath();
        }

        /// <summary>
        /// Mark the project file as changed and needs to save
        /// </summary>
        public void MarkProjectAsDirty()
        {
            // A dirty mark made while the implementation is missing is lost, so a later
            // IsProjectDirty also reports false.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return;
            }
            _projectServiceImpl.MarkProjectAsDirty();
        }

        /// <summary>
        /// Return dirty state of the project
        /// </summary>
        /// <returns></returns>
        public bool IsProjectDirty()
        {
            // The false fallback means unsaved changes are reported as absent when no
            // implementation exists.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return false;
            }
            return _projectServiceImpl.IsProjectDirty();
        }

        /// <summary>
        /// Subscribe the callback for the service
        /// </summary>
        public void Subscribe()
        {
            // Subscribe and Unsubscribe are both no-ops without an implementation, so calling them
            // in pairs stays balanced.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return;
            }
            _projectServiceImpl.Subscribe();
        }

        /// <summary>
        /// Unsubscribe the callback for the service
        /// </summary>
        public void Unsubscribe()
        {
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return;
            }
            _projectServiceImpl.Unsubscribe();
        }

        /// <summary>
        /// Get all templates specific to the assigned display version
        /// </summary>
        /// <returns></returns>
        public IVCResult<List<IVMxVCPInfoV1>> GetAllTemplatesOfBackend(string displayBackendVersion)
        {
            // An empty result is returned rather than an empty list when the implementation is
            // missing.
            if (null == _projectServiceImpl)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service impl!");
                return new VCResult<List<IVMxVCPInfoV1>>();
            }
            return _projectServiceImpl.GetAllTemplatesOfBackend(displayBackendVersion);
        }

    }
}
