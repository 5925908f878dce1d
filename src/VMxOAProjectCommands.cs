/*
 * Routes project commands for opening, closing, saving and creating a project by name to a
 * handler. Each handler checks preconditions against the project service, the session state
 * controller and, for close and save, the scheduling service. Only then does it request a state
 * operation and report the outcome through the response sender. Checks run in a fixed order, and
 * the first one that fails traces a message, in most cases sends a failure response with a detail
 * code, and returns false. Services are read fresh on every access through private properties,
 * which return null when the service provider is missing.
 */
using System;
using System.Diagnostics;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.SAF.Utilities;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Keeps no state of its own beyond the two injected references, so any state used for a
    /// decision is read from the services at the moment a command arrives.
    /// </summary>
    public class VMxOAProjectCommands : IMWOACommand
    {
        /// <summary>
        /// May be null; each handler checks it before any response is sent, and a null value makes
        /// the handler return false silently.
        /// </summary>
        private readonly IResponse _sendResponse;
        /// <summary>
        /// If null, every service property below returns null after tracing, so every handler fails
        /// its service check.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        public VMxOAProjectCommands(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns false without sending a response for a null command or an unknown name.
        /// Otherwise it returns the handler's result. Names are compared exactly, so
        /// "vc_oa_openproject" falls to the default branch.
        /// </summary>
        public bool HandleCommand(command receivedCommand)
        {
            if (receivedCommand == null)
            {
                VMxBTracer.Trace("Empty Command!"); return false;
            }
            var result = false;
            switch (receivedCommand.name)
            {
                case "VC_OA_OPENPROJECT":
                    result = HandleOpenCommand(receivedCommand);
                    break;
                case "VC_OA_CLOSEPROJECT":
                    result = HandleCloseCommand(receivedCommand);
                    break;
                case "VC_OA_SAVEPROJECT":
                    result = HandleSaveCommand(receivedCommand);
                    break;
                case "VC_OA_CREATEPROJECT":
                    result = HandleCreateCommand(receivedCommand);
                    break;
                default:
					VMxBTracer.Text("Invalid command: " + receivedCommand.name);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Services are checked before the sender, so a missing service ends the command with no
        /// response at all.
        /// </summary>
        private bool HandleOpenCommand(command openCommand)
        {
            if ((ProjectService == null) || (StateOperationManager == null))
            {
                VMxBTracer.Trace("Can't access services!");
                return false;
            }

            if (_sendResponse == null)
            {
                VMxBTracer.Trace("Cannot send response!");
                return false;
            }

            // Check command argument
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(openCommand,0, "VC_OA_CMD_PARAM_VCP_PATH"))
            {
                VMxBTracer.Trace("No parameter available!");
                _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // A project that is already loaded blocks opening a second one.
            if (ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace("Project already opened!");
                _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_PROJECT_OPEN", false);
                return false;
            }
            
            // The machine must be in Stop. This failure reuses the PROJECT_OPEN detail code rather
            // than a separate one.
            if (SessionStateController.MachineState != MWMachineStateEnum.MWMachineStateStop)
            {
                VMxBTracer.Trace("not in closed state!");
                _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_PROJECT_OPEN", false);
                return false;
            }

            // Reads the path from the first parameter, the one just checked against the VCP path
            // parameter name.
            VMxOAParamHelper paramHelper = new VMxOAParamHelper(openCommand.parameter[0]);
            var filePathResult = paramHelper.GetString();
            if (!filePathResult.Succeeded)
            {
                VMxBTracer.Trace("Parameter invalid!");
                _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            SUFileHelper fileHelper = new SUFileHelper(filePathResult.Value, false);
            if (!fileHelper.Exists())
            {
                VMxBTracer.Text("File <" + filePathResult.Value + "> does not exist");
                _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_FILE_NOT_FOUND", false);
                return false;
            }

            // Validation happens before the load, so an existing but unacceptable file gets
            // FILE_INVALID instead of a failed load.
            if (!ProjectService.IsValidProjectFile(filePathResult.Value))
            {
                VMxBTracer.Text("File <"+ filePathResult.Value + "> is invalid");
                _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_FILE_INVALID", false);
                return false;
            }

            // Blocks until the load operation finishes. On failure, result.Value carries the error
            // code examined below.
            var result = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VMxStateOperationLoadSession, filePathResult.Value);
            if (!result.Succeeded)
            {
                VMxBTracer.Trace("LoadSession failed");
                // Only an unavailable license gets a specific detail (CNCSW_UNAVAILABLE); every
                // other load failure sends a bare failure response.
                if (result.Value.ErrorCode == VMxErrorCodes.VMxErrorLicenseUnavailable)
                {
                    _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_CNCSW_UNAVAILABLE", false);
                    return false;
                }

                _sendResponse.SendResponse(openCommand, false);
                return false;
            }
			
            // If the provider or the hosting service is null, the chain yields null, which the
            // next check treats the same as a failed embedding.
            var embedded = _serviceProvider?.ViewletHostingService?.EmbedViewletsWindow();
            if (!(embedded ?? false))
            {
                VMxBTracer.Trace("Embedding viewlets window failed");
                // The session is already loaded at this point and nothing undoes it. The embedding
                // problem is reported with a warning detail and a false flag, and the handler
                // returns whatever the sender returns.
                return _sendResponse.SendResponse(openCommand, "VC_CMD_RETDETAILS_WINDOW_EMBEDDING_WARNING", false);
            }

            return _sendResponse.SendResponse(openCommand, true);
        }

        /// <summary>
        /// Unlike open, this handler checks the sender first and answers missing services with
        /// INTERNAL_ERROR. It needs two parameters: the path at index 0 and the CNC software
        /// version at index 1.
        /// </summary>
        private bool HandleCreateCommand(command createCommand)
        {

            // Can not handle it, if communication is not available
            if (_sendResponse == null)
            {
                VMxBTracer.Trace("Cannot send response!");
                return false;
            }

            // Check for availability of necessary services
			if ((ProjectService == null) || (StateOperationManager == null) || (SessionStateController == null))
            {
                VMxBTracer.Trace("Can't access services!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            // Check command parameters
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(createCommand,0,"VC_OA_CMD_PARAM_VCP_PATH"))
            {
                VMxBTracer.Trace("vcp path parameter missing!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(createCommand, 1, "VC_OA_CMD_PARAM_CNCSW_VERSION"))
            {
                VMxBTracer.Trace("No parameter available!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // Check, if project has already been opened
            if (ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace("Project already opened!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_PROJECT_OPEN", false);
                return false;
            }

            // The machine must be in Stop, as for open, but a failure here is reported as
            // INTERNAL_ERROR.
            if (SessionStateController.MachineState != MWMachineStateEnum.MWMachineStateStop)
            {
                VMxBTracer.Trace("not in closed state!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            // Get path from command
            VMxOAParamHelper createParamHelper = new VMxOAParamHelper(createCommand.parameter[0]);
            var filePathResult = createParamHelper.GetString();
            if (!filePathResult.Succeeded)
            {
                VMxBTracer.Trace("Parameter invalid!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
			}
			// The comparison is case-sensitive, so "cell.vcp" passes and "cell.VCP" is rejected.
			if(!filePathResult.Value.EndsWith(".vcp"))
			{
				VMxBTracer.Trace("filename must end with '.vcp' !");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
			}

            SUFileHelper fileHelper = new SUFileHelper(filePathResult.Value, false);
            // This is the reverse of open: the target must not exist yet, so an existing file is
            // never overwritten here.
            if (fileHelper.Exists())
            {
                VMxBTracer.Text("File <" + filePathResult.Value + "> does already exist");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_FILE_CREATION_FAILED", false);
                return false;
            }

            // Get CNC Software Version from OA command
            VMxOAParamHelper versionParamHelper = new VMxOAParamHelper(createCommand.parameter[1]);
            var cncSwVersionResult = versionParamHelper.GetString();
            if (!cncSwVersionResult.Succeeded)
            {
                VMxBTracer.Trace("Parameter invalid!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }
            // Looks up the installed backend matching the requested version string. Failure means
            // that CNC software version is not installed, which is reported as CNCSW_UNAVAILABLE.
            IVCResult<IVMxBackendIdentityV1> backendIdResult = BackendService.GetInstalledBackendVersion(cncSwVersionResult.Value);

            if (!backendIdResult.Succeeded)
            {
                VMxBTracer.Trace("cnc software unavailable!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_CNCSW_UNAVAILABLE", false);
                return false;
            }

            // Uses fileHelper.Path rather than the raw parameter string, and the load below
            // receives that same path.
            if (!ProjectService.CreateNewProject(fileHelper.Path,backendIdResult.Value,cncSwVersionResult.Value))
            {
                VMxBTracer.Trace("creating project failed failed!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_FILE_CREATION_FAILED", false);
                return false;
            }

            // Loads the newly created project. If loading fails, the file written by
            // CreateNewProject is left in place and INTERNAL_ERROR is sent.
            var result = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VMxStateOperationLoadSession, fileHelper.Path);
            if (!result.Succeeded)
            {
                VMxBTracer.Trace("creating project failed failed!");
                _sendResponse.SendResponse(createCommand, "VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            return _sendResponse.SendResponse(createCommand, true);
        }

        /// <summary>
        /// Closing requires a loaded project, an idle scheduler and the Run machine state, checked
        /// in that order. Missing services end the command without a response.
        /// </summary>
        private bool HandleCloseCommand(command closeCommand)
        {
             // Can not handle it, if communication is not available
            if (_sendResponse == null)
            {
                VMxBTracer.Trace("Cannot send response!");
                return false;
            }

            // Check for availability of the service
            if ((ProjectService == null) || (StateOperationManager == null) || (SessionStateController == null) || (SchedulingService == null))
            {
                VMxBTracer.Trace("Can't access services!");
                return false;
            }

            // Attempt to CloseSession while no project is active
            if (!ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace("no project open");
                _sendResponse.SendResponse(closeCommand,"VC_CMD_RETDETAILS_NO_PROJECT_OPEN",false);
                return false;
            }

            // Check if simulation is running
            if (SchedulingService.IsRunning)
            {
                VMxBTracer.Trace("simulation running");
                _sendResponse.SendResponse(closeCommand,"VC_CMD_RETDETAILS_SIM_RUNNING", false);
                return false;
            }
            
            // Run is the state a loaded session is expected to be in; any other state is reported
            // as INTERNAL_ERROR.
            if (SessionStateController.MachineState != MWMachineStateEnum.MWMachineStateRun)
            {
                VMxBTracer.Trace("not in open state!");
                _sendResponse.SendResponse(closeCommand,"VC_CMD_RETDETAILS_INTERNAL_ERROR", false);
                return false;
            }

            // This operation needs no argument, unlike the load, and any failure sends a bare
            // failure response.
            var result = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VMxStateOperationCloseSession);
            if (!result.Succeeded)
            {
                VMxBTracer.Trace("close failed!");
                _sendResponse.SendResponse(closeCommand, false);
                return false;
            }

            return _sendResponse.SendResponse(closeCommand, true);
        }

        /// <summary>
        /// Mirrors close, but adds a read-only check on the project file before the save operation
        /// is requested.
        /// </summary>
        private bool HandleSaveCommand(command saveCommand)
        {
            // Can not handle it, if communication is not available
            if (_sendResponse == null)
            {
                VMxBTracer.Trace("Cannot send response!");
                return false;
            }

            // Check for availability of the service
            if ((ProjectService == null) || (StateOperationManager == null) || (SessionStateController == null) || (SchedulingService == null))
            {
                VMxBTracer.Trace("Cant access service!");
                return false;
            }

            // Attempt to SaveSession while no project is active
            if (!ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace("no project open");
                _sendResponse.SendResponse(saveCommand,"VC_CMD_RETDETAILS_NO_PROJECT_OPEN",false);
                return false;
            }

            // Check if simulation is running
            if (SchedulingService.IsActive)
            {
                VMxBTracer.Trace("simulation running");
                _sendResponse.SendResponse(saveCommand,"VC_CMD_RETDETAILS_SIM_RUNNING", false);
                return false;
            }
            
            // _serviceProvider is non-null here because ProjectService already passed its null
            // check, which only happens when the provider exists.
            if (_serviceProvider.SessionStateController.MachineState != MWMachineStateEnum.MWMachineStateRun)
            {
                VMxBTracer.Trace("not in closed state!");
                // A wrong machine state is reported with the PROJECT_OPEN detail code.
                _sendResponse.SendResponse(saveCommand,"VC_CMD_RETDETAILS_PROJECT_OPEN", false);
                return false;
            }

            // Check project file readonly 
            SUFileHelper fileHelper = new SUFileHelper(ProjectService.GetProjectFilePath(), false);
            if (fileHelper.IsReadOnly())
            {
                VMxBTracer.Text("file <" + ProjectService.GetProjectFilePath() + "> is readonly");
                _sendResponse.SendResponse(saveCommand, "VC_CMD_RETDETAILS_FILE_WRITEPROTECTED", false);
                return false;
            }

            // Saves to the current project path. On failure, that path is traced and a bare
            // failure response is sent.
            var result = StateOperationManager.RequestAndWaitForOperation(VMxStateOperationEnum.VMxStateOperationSaveSession); 
            if (!result.Succeeded)
            {
                VMxBTracer.Text("project could not be saved to <" + ProjectService.GetProjectFilePath() + "> could not be saved");
                _sendResponse.SendResponse(saveCommand, false);
                return false;
            }

            return _sendResponse.SendResponse(saveCommand,true);
        }

        /// <summary>
        /// Needs two hops, the provider and then its backend service provider, and either one being
        /// null yields null.
        /// </summary>
        private IMWSchedulingService SchedulingService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace("Can't access service provider");
                    return null;
                }

                if (_serviceProvider.BackendServiceProvider == null)
                {
                    VMxBTracer.Trace("Can't access backend service provider");
                    return null;
                }

                return _serviceProvider.BackendServiceProvider.SchedulingService;
            }
        }


        /// <summary>
        /// Only the provider is checked; whatever the provider returns for BackendService is passed
        /// through unchanged.
        /// </summary>
        private IMWBackendService BackendService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace("Can't access service provider");
                    return null;
                }

                return _serviceProvider.BackendService;
            }
        }

        /// <summary>
        /// Used by every handler for project state: whether a file is loaded, validation, creation
        /// and the current path.
        /// </summary>
        private IMWProjectService ProjectService
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace("Can't access service provider");
                    return null;
                }

                return _serviceProvider.ProjectService;
            }
        }

        /// <summary>
        /// Supplies the blocking RequestAndWaitForOperation calls that load, close and save
        /// sessions.
        /// </summary>
        private IVMxStateOperationManagerV1 StateOperationManager
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace("Can't access service provider");
                    return null;
                }

                return _serviceProvider.StateOperationManager;
            }
        }

        /// <summary>
        /// Supplies MachineState; open and create require Stop, while close and save require Run.
        /// </summary>
        private IMWSessionStateController SessionStateController
        {
            get
            {
                if (_serviceProvider == null)
                {
                    VMxBTracer.Trace("Can't access service provider");
                    return null;
                }

                return _serviceProvider.SessionStateController;
            }
        }

    }
}
