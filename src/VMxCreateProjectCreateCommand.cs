/*
 * Creates the project file as the second command in the create-project stack, sharing its command
 * data with the prepare command. Execute copies the template over the project path, sets the
 * copy's read access and write time, then has the project service write the backend version and
 * display version into it; each step traces and returns false on failure, ending the sequence. On
 * failure VMxCommandProcessor first calls ExecuteRetrogressive here, which deletes the project
 * file if present, and then calls it on the prepare command.
 */
using System;
using System.Collections.Generic;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Command to create a project.
    /// This class encapsulates all clean up requirements.
    /// </summary>
    internal class VMxCreateProjectCreateCommand : IMWCommand
    {
        /// <summary>
        /// Project service
        /// </summary>
        private readonly IVMxProjectServiceV1 _projectService;

        /// <summary>
        /// Operation data
        /// </summary>
        private readonly VMxCreateProjectCommandData _commandData;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projectService">project service</param>
        /// <param name="commandData">command data</param>
        public VMxCreateProjectCreateCommand(IVMxProjectServiceV1 projectService, VMxCreateProjectCommandData commandData)
        {
            // Neither argument is checked here; a null is caught later by Execute, which traces
            // and returns false instead of throwing.
            _projectService = projectService;
            _commandData = commandData;
        }

        /// <summary>
        /// Execute project create command.
        /// </summary>
        /// <returns>true if no error occurred, false otherwise</returns>
        public bool Execute()
        {
            if (_commandData == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command data!");
                return false;
            }

            if (_projectService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access project service!");
                return false;
            }

            // Create project file (.vcp) now
            SUFileHelper templateFileHelper = new SUFileHelper(_commandData.TemplateFilePath, false);
            SUFileHelper projectFileHelper = new SUFileHelper(_commandData.ProjectFilePath, false);
            // Overwrite is true, so a file already at the project path is replaced with the
            // template copy. From this point on, a later failure leaves the copied file in place
            // until ExecuteRetrogressive removes it.
            if (!templateFileHelper.CopyTo(projectFileHelper.Path, true))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not copy file: {0}!", templateFileHelper.Path);
                return false;
            }

            // Done before the project service writes the version values into the file below.
            if (!projectFileHelper.SetReadAccess(false))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not set read access to file: {0}!", projectFileHelper.Path);
                return false;
            }

            if (!projectFileHelper.UpdateLastWriteTime())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not touch file: {0}!", projectFileHelper.Path);
                return false;
            }

            // Set backend version.
            if (!_projectService.SetVcpVersion(_commandData.ProjectFilePath, _commandData.BackendIdentity))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't set vcp version at {0} to {1}!", _commandData.ProjectFilePath, _commandData.BackendIdentity.Version.ToVersionString);
                return false;
            }

            // Set backend display version.
            if (!_projectService.SetVcpDisplayVersion(_commandData.ProjectFilePath, _commandData.DisplayVersion))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't set vcp display version at {0} to {1}!", _commandData.ProjectFilePath, _commandData.DisplayVersion);
                return false;
            }


            // Reached only after the file exists and both version values were written.
            return true;
        }

        /// <summary>
        /// Retrogressive execution
        /// </summary>
        /// <returns>true OK, false NOK</returns>
        public bool ExecuteRetrogressive()
        {
            // Without command data the project path is unknown, so nothing can be deleted.
            if (_commandData == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command data!");
                return false;
            }

            // If error occurrs delete vcp
            SUFileHelper projectFileHelper = new SUFileHelper(_commandData.ProjectFilePath, false);
            // The existence check lets rollback succeed when the copy never happened, for example
            // when Execute failed at the copy step or earlier.
            if (projectFileHelper.Exists())
            {
                if (!projectFileHelper.Delete())
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Failed to delete {0}!", _commandData.ProjectFilePath);
                    return false;
                }
            }

            return true;
        }
    }
}
