/*
 * Runs a middleware session through its life: opening or creating a session, booting the
 * simulation and shutting it down, saving, resetting, closing, and finally ending the application.
 * Public operations bracket their work with SendStateChangeEvent calls. Each call maps a
 * state-change code onto MachineState, which is mirrored to the OA station, and then broadcasts
 * the raw code through the event service. Most failures go through SetErrorState, which posts
 * E_ERROR. The real work is delegated to MWSessionStateTools, the two service providers and the
 * project service. OnVCEvent reacts to incoming events, and Close only proceeds once the state is
 * closed or in error.
 */
using Siemens.VirtualCommisioning.Utilities;
using Siemens.SAF.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.IO;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Acts both as the session state controller and as an event listener, and OnVCEvent is the
    /// listener entry point. All operations share one machine state, held in _machineState and
    /// exposed through MachineState.
    /// </summary>
    public class MWSessionStateController :
        IMWSessionStateController,
        IVMxEventListener
    {
        private readonly IMWServiceProvider _serviceProvider;
        /// <summary>
        /// Supplies the scheduling and work-data services, which are used during boot, shutdown,
        /// load, save and error handling.
        /// </summary>
        private readonly IMWBackendServiceProvider _backendServiceProvider;

        /// <summary>
        /// Built in the constructor from the same two providers, so the tools work on the same
        /// services as this controller.
        /// </summary>
        private readonly MWSessionStateTools _stateControllerTools;

        /// <summary>
        /// Backing field for MachineState. Writes should go through the property so the OA station
        /// is updated too. Close reads this field directly.
        /// </summary>
        private MWMachineStateEnum _machineState;

        /// <summary>
        /// Ends the application. It is invoked synchronously by ShutdownApplication, or from a
        /// thread-pool thread by ExecuteShutDown after Close.
        /// </summary>
        private readonly Action _shutDownAction;

        /// <summary>
        /// Supplies the other application's process id, waits for that application to close and can
        /// terminate it.
        /// </summary>
        private readonly IMWAnotherAppHelper _anotherAppHelper;
        /// <summary>
        /// Decides who ends the application. In E_SIMULATION_BORROW_SERVICES mode, shutdown is
        /// routed through the other application.
        /// </summary>
        private readonly MWModeEnum _mwMode;

        /// <summary>
        /// Arguments are stored without checks. Most methods test the providers for null
        /// themselves, log an error and return a failure.
        /// </summary>
        public MWSessionStateController(IMWServiceProvider serviceProvider, IMWBackendServiceProvider backendServiceProvider, Action shutDownAction, IMWAnotherAppHelper anotherAppHelper, MWModeEnum mwMode)
        {
            _shutDownAction = shutDownAction;
            _serviceProvider = serviceProvider;
            _backendServiceProvider = backendServiceProvider;
            _anotherAppHelper = anotherAppHelper;
            _mwMode = mwMode;
            _stateControllerTools = new MWSessionStateTools(serviceProvider, backendServiceProvider);
            // Set through the property rather than the field, so the OA station receives the
            // closed state right away if the provider chain is present.
            MachineState = MWMachineStateEnum.E_SESSION_CLOSED;
        }

        /// <summary>
        /// Validates the event service, translates the state-change code into a machine state, then
        /// sends the event. The state is written before sending, so if SendEvent returns false,
        /// MachineState already holds the new value and the caller still sees false. If the
        /// provider or event service is missing, the state is left unchanged.
        /// </summary>
        bool SendStateChangeEvent(VMxStateChangeEnum stateChangeParam)
        {
            if (_serviceProvider == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No service provider!");
                return false;
            }

            if (_serviceProvider.EventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No event service !");
                return false;
            }

            // Several codes fold into the same state. E_BOOTED, E_SESSION_OPENED and the close,
            // save failures all yield E_SESSION_OPENED, so a failed save or close leaves the
            // session usable. E_RESETED yields E_SIMULATION_RUNNING.
            switch (stateChangeParam)
            {
                case VMxStateChangeEnum.E_CLOSE_SESSION:
                    {
                        MachineState = MWMachineStateEnum.E_CLOSE_SESSION_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_CLOSED_SESSION:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_CLOSED;
                        break;
                    }
                case VMxStateChangeEnum.E_SESSION_CLOSE_FAILED:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_OPENED;
                        break;
                    }
                case VMxStateChangeEnum.E_SESSION_OPENED:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_OPENED;
                        break;
                    }
                case VMxStateChangeEnum.E_SESSION_OPEN_FAILED_CLEAN:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_CLOSED;
                        break;
                    }
                case VMxStateChangeEnum.E_SCHEDULING_START:
                    {
                        MachineState = MWMachineStateEnum.E_SIMULATION_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_BOOTED:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_OPENED;
                        break;
                    }
                case VMxStateChangeEnum.E_ERROR:
                    {
                        MachineState = MWMachineStateEnum.E_ERROR_OCCURRED;
                        break;
                    }
                case VMxStateChangeEnum.E_OPEN_SESSION:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_LOADING;
                        break;
                    }
                case VMxStateChangeEnum.E_BOOT_START:
                    {
                        MachineState = MWMachineStateEnum.E_LOADING_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_SCHEDULING_STOP:
                    {
                        MachineState = MWMachineStateEnum.E_SHUTDOWN_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_RESET:
                    {
                        MachineState = MWMachineStateEnum.E_RESET_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_RESETED:
                    {
                        MachineState = MWMachineStateEnum.E_SIMULATION_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_SAVE_SESSION:
                    {
                        MachineState = MWMachineStateEnum.E_SAVE_RUNNING;
                        break;
                    }
                case VMxStateChangeEnum.E_SESSION_SAVE_FAILED:
                    {
                        MachineState = MWMachineStateEnum.E_SESSION_OPENED;
                        break;
                    }
                // Any code not listed above puts the machine in E_ERROR_OCCURRED, but the event
                // still carries that code's own value.
                default:
                    {
                        MachineState = MWMachineStateEnum.E_ERROR_OCCURRED;
                        break;
                    }
            }

            // Listeners receive the state-change code cast to uint, not the machine state derived
            // from it.
            return _serviceProvider.EventService.SendEvent(VMxEventTypeEnum.SEND_STATECHANGE_EVENT, (uint)stateChangeParam);
        }

        /// <summary>
        /// True only for E_ERROR_OCCURRED. The other states, including the *_RUNNING transitional
        /// ones, count as not in error.
        /// </summary>
        public bool MachineInErrorState => MachineState == MWMachineStateEnum.E_ERROR_OCCURRED;

        public MWMachineStateEnum MachineState
        {
            get => _machineState;
            set
            {
                _machineState = value;
                // The null-conditional chain skips the OA update when any link is missing. The
                // field is still set, so local state and the station can differ.
                _serviceProvider?.OACommService?.OAStation?.SetMachineState(_machineState);
            }
        }

        /// <summary>
        /// Tears the simulation down in a fixed order: stop scheduling, shut down components, clean
        /// the process, reset the cycle counter, drop registered OA events, then signal shutdown
        /// finished. Each failure returns at once with its own code, so the later steps are
        /// skipped. For example, a failed Clean returns E_CLEAN_FAILED with the cycle counter
        /// untouched.
        /// </summary>
        private IVCResult<VMxErrorCodes> ShutdownMachine()
        {
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Entering ShutdownMachine");

            if (_serviceProvider == null || _serviceProvider.ComponentService == null ||
                _backendServiceProvider == null || _backendServiceProvider.SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_INTERNAL_ERROR, false);
            }

            if (_stateControllerTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access state controller tools!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Start Shutdown -----------------------!");
            // The return value of StopScheduling plays no part in the result; only the checks that
            // follow can fail this method.
            _stateControllerTools.StopScheduling();

            if (!_serviceProvider.ComponentService.ShutdownComponents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ShutdownComponents failed!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            if (!_stateControllerTools.Clean())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Process clean failed!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_CLEAN_FAILED, false);
            }

            // Runs only after components were shut down and the process cleaned, so a following
            // boot counts cycles from the reset value.
            _backendServiceProvider.SchedulingService.ResetCycleCounter();

            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Shutdown Done -----------------------!");
            // Clears every event subscription held by the OA comm service before shutdown is
            // reported as finished.
            _serviceProvider.OACommService.RegisteredEvents.RemoveAll();

            if (!_serviceProvider.EventService.SendEvent(VMxEventTypeEnum.SEND_SHUTDOWN_FINISHED_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to signal shutdown finished!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_OK, true);
        }

        /// <summary>
        /// Boots the simulation. It sends the boot-started event, switches to E_LOADING_RUNNING,
        /// passes the other application's PID to the components, boots them, signals boot finished,
        /// starts scheduling, switches to E_SIMULATION_RUNNING and sets full speed. Failures in the
        /// event, boot and scheduling steps also post E_ERROR. A failed state change or PID send
        /// only returns false, which leaves the last state set.
        /// </summary>
        public bool TurnOn()
        {
            if (_serviceProvider == null || _stateControllerTools == null ||
                _serviceProvider.ComponentService == null || _serviceProvider.ProjectService == null ||
                _serviceProvider.ProjectService.ProjectState == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return false;
            }

            // The boot-started event goes out before the state change to E_BOOT_START, so
            // listeners hear of the boot before the machine state moves.
            if (!_serviceProvider.EventService.SendEvent(VMxEventTypeEnum.SEND_BACKEND_BOOT_STARTED_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to signal boot start!");
                SetErrorState();
                return false;
            }

            //BootMachine
            if (!SendStateChangeEvent(VMxStateChangeEnum.E_BOOT_START))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return false;
            }

            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Entering BootMachine");

            // A PID of 0 means none is known, whether the helper is null or returns 0. Boot then
            // continues with only a warning. A PID of 4321, for example, is sent to every
            // component as the argument "4321".
            int pid = _anotherAppHelper?.GetAnotherAppPID() ?? 0;
            if (pid != 0)
            {
                MWPerformCommandTool performCommandTool = new MWPerformCommandTool(_serviceProvider.ComponentService);
                if (!performCommandTool.SendPerformCommandToAllComponents("RegisterForeignProcessID",pid.ToString()))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send another app PID!");
                    return false;
                }
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "can't get another app PID!");
            }

            // The project is marked dirty before the components boot. After that, only
            // LoadProjectFile, SaveMachine or OpenProject mark it clean again.
            _serviceProvider.ProjectService.ProjectState.MarkAsDirty();

            if (!_serviceProvider.ComponentService.BootComponents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BootComponents failed!");
                SetErrorState();
                return false;
            }

            if (!_serviceProvider.EventService.SendEvent(VMxEventTypeEnum.SEND_BACKEND_BOOT_FINISHED_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to signal boot finished!");
                SetErrorState();
                return false;
            }

            // Scheduling starts only after components booted and boot-finished was signalled.
            if (!_stateControllerTools.StartScheduling())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartScheduling failed!");
                SetErrorState();
                return false;
            }

            if (!SendStateChangeEvent(VMxStateChangeEnum.E_SCHEDULING_START))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return false;
            }

            // Sets the wait strategy to as-fast-as-possible and continues scheduling, so a
            // successful TurnOn always ends at full speed whatever speed was set before.
            SetSchedulerVelocity(VMxSchedulingVelocityEnum.E_SIMULATE_AS_FAST_AS_POSSIBLE);

            return true;
        }

        /// <summary>
        /// Stops the simulation but keeps the session. The state first becomes E_SHUTDOWN_RUNNING,
        /// then the shutdown-started event and ShutdownMachine run. E_BOOTED then maps the state
        /// back to E_SESSION_OPENED.
        /// </summary>
        public bool TurnOff()
        {
            if (_serviceProvider == null || _serviceProvider.EventService == null ||
                _serviceProvider.OACommService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return false;
            }

            if (!SendStateChangeEvent(VMxStateChangeEnum.E_SCHEDULING_STOP))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return false;
            }

            if (!_serviceProvider.EventService.SendEvent(VMxEventTypeEnum.SEND_SHUTDOWN_STARTED_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to signal shutdown start!");
                SetErrorState();
                return false;
            }

            // Only the success flag is checked. The specific error code from ShutdownMachine is
            // not passed on.
            if (!ShutdownMachine().Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ShutdownMachine failed!");
                SetErrorState();
                return false;
            }

            if (!SendStateChangeEvent(VMxStateChangeEnum.E_BOOTED))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Changes the scheduling speed. Realtime and as-fast-as-possible both store the wait
        /// strategy and then continue scheduling. Paused is handed to PauseScheduling, and the
        /// error value only logs a warning. Missing services end the call silently, apart from the
        /// log.
        /// </summary>
        public void SetSchedulerVelocity(VMxSchedulingVelocityEnum schedulerVelocity)
        {
            if (_serviceProvider == null || _serviceProvider.NCUPerformanceService == null ||
                _stateControllerTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service");
                return;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Setting Simulation Speed:{0}", schedulerVelocity);
            switch (schedulerVelocity)
            {
                case VMxSchedulingVelocityEnum.E_SIMULATE_AS_FAST_AS_POSSIBLE_ERROR:
                    {
                        VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Unknown scheduling state!");
                        break;
                    }
                case VMxSchedulingVelocityEnum.E_SIMULATE_PAUSED:
                    {
                        PauseScheduling();
                        break;
                    }
                case VMxSchedulingVelocityEnum.E_SIMULATE_REALTIME:
                    {
                        _serviceProvider.NCUPerformanceService.SchedulingWaitStrategy = VMxSchedulingVelocityEnum.E_SIMULATE_REALTIME;
                        _stateControllerTools.ContinueScheduling();
                        break;
                    }
                case VMxSchedulingVelocityEnum.E_SIMULATE_AS_FAST_AS_POSSIBLE:
                    {
                        _serviceProvider.NCUPerformanceService.SchedulingWaitStrategy = VMxSchedulingVelocityEnum.E_SIMULATE_AS_FAST_AS_POSSIBLE;
                        _stateControllerTools.ContinueScheduling();
                        break;
                    }
                default:
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Unexpected scheduling velocity value: {0}", schedulerVelocity.ToString());
                        break;
                    }
            }
        }

        /// <summary>
        /// Opens an empty session: E_OPEN_SESSION sets E_SESSION_LOADING, the tools start the
        /// machine, then E_SESSION_OPENED. Unlike OpenSessionWithFile, nothing here cleans the
        /// process, joins a backend or opens a project file.
        /// </summary>
        public bool CreateNewSession()
        {
            if (!SendStateChangeEvent(VMxStateChangeEnum.E_OPEN_SESSION))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return false;
            }

            if (_stateControllerTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access tools");
                return false;
            }

            if (!_stateControllerTools.StartMachine())
            {
                SetErrorState();
                return false;
            }

            if (!SendStateChangeEvent(VMxStateChangeEnum.E_SESSION_OPENED))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a session from a project file. The state goes to E_SESSION_LOADING and LoadSession
        /// runs. On success the state becomes E_SESSION_OPENED. On failure, three recoverable codes
        /// return the machine to closed and all other codes post E_ERROR. The LoadSession result is
        /// returned in both cases.
        /// </summary>
        public IVCResult<IVMxErrorInfoV1> OpenSessionWithFile(string sFileName)
        {
            if (!SendStateChangeEvent(VMxStateChangeEnum.E_OPEN_SESSION))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR), false);
            }

            IVCResult<IVMxErrorInfoV1> loadSessionRes = LoadSession(sFileName);

            if (!loadSessionRes.Succeeded)
            {
                // For example, a file whose VCP version can't be read yields E_PROJECT_INVALID.
                // E_SESSION_OPEN_FAILED_CLEAN then maps the state to E_SESSION_CLOSED, which
                // overrides any E_ERROR that LoadSession posted while opening the project.
                switch (loadSessionRes.Value.ErrorCode)
                {
                    case VMxErrorCodes.E_PROJECT_INVALID:
                    case VMxErrorCodes.E_START_MACHINE_FAILED:
                    case VMxErrorCodes.E_MISSING_BACKEND:
                        {
                            //clean machine do not set RequiredErrors - it should be possible to fix project, save it and open again
                            if (!SendStateChangeEvent(VMxStateChangeEnum.E_SESSION_OPEN_FAILED_CLEAN))
                            {
                                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                                return new VCResult<IVMxErrorInfoV1>(
                                    new VCErrorInfo(
                                        VMxErrorCodes.E_INTERNAL_ERROR), false);
                            }

                            break;
                        }
                    // Other codes, such as E_CLEAN_FAILED, E_MISSING_SAF_COMPONENT or
                    // E_CLOSE_PROJECT_FAILED, leave the machine in E_ERROR_OCCURRED.
                    default:
                        {
                            SetErrorState();
                            break;
                        }
                }
            }
            else
            {
                if (!SendStateChangeEvent(VMxStateChangeEnum.E_SESSION_OPENED))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(
                            VMxErrorCodes.E_INTERNAL_ERROR), false);
                }
            }

            return loadSessionRes;
        }

        /// <summary>
        /// Reads the backend identity stored in the project file, checks that a backend of that
        /// version is installed, and joins it. In both backend failures, the display version string
        /// is stored in the error data collection. Its id travels with the error code, so a message
        /// can name the missing version. A missing backend returns E_MISSING_BACKEND, and a failed
        /// join returns E_MISSING_SAF_COMPONENT.
        /// </summary>
        private IVCResult<IVMxErrorInfoV1> CheckForAndJoinBackend(string sFileName)
        {
            IVCResult<IVMxBackendIdentityV1> matchingBackendRes = _serviceProvider.ProjectService.GetVcpVersion(sFileName);
            if (!matchingBackendRes.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "can't get VCP version!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_PROJECT_INVALID),
                    false);
            }

            //Evaluate backend
            if (!_serviceProvider.BackendService.HasInstalledBackend(matchingBackendRes.Value.Version))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "no suitable backend found for version {0}!", matchingBackendRes.Value.Version.ToString());
                // The internal version string is the fallback. It is replaced when the project
                // file also holds a display version.
                string displayVersionString = matchingBackendRes.Value.Version.ToVersionString;
                IVCResult<string> displayVersionRes = _serviceProvider.ProjectService.GetVcpDisplayVersion(sFileName);
                if (displayVersionRes.Succeeded)
                {
                    displayVersionString = displayVersionRes.Value;
                }
                else
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "can't get VCP display version  --> using internal version for error message!");
                }

                // If the string can't be stored, E_NO_ANSWER is returned without an error data id
                // in place of the backend code.
                IVCResult<uint> insertedErrorDataId = _serviceProvider.ErrorService.ErrorDataCollection.InsertErrorData(displayVersionString);
                if (!insertedErrorDataId.Succeeded)
                {
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(VMxErrorCodes.E_NO_ANSWER),
                        false);
                }

                return  new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_MISSING_BACKEND,
                        insertedErrorDataId.Value),
                    false);
            }

            // At this point a matching backend is installed, so a failure here is reported with a
            // different code than a missing backend.
            if (!_serviceProvider.BackendService.JoinBackend(matchingBackendRes.Value))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't load components!");
                string displayVersionString = matchingBackendRes.Value.Version.ToVersionString;
                IVCResult<string> displayVersionRes = _serviceProvider.ProjectService.GetVcpDisplayVersion(sFileName);
                if (displayVersionRes.Succeeded)
                {
                    displayVersionString = displayVersionRes.Value;
                }
                else
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "can't get VCP display version  --> using internal version for error message!");
                }

                IVCResult<uint> insertedErrorDataId = _serviceProvider.ErrorService.ErrorDataCollection.InsertErrorData(displayVersionString);
                if (!insertedErrorDataId.Succeeded)
                {
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(VMxErrorCodes.E_NO_ANSWER),
                        false);
                }

                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_MISSING_SAF_COMPONENT,
                        insertedErrorDataId.Value),
                    false);
            }

            return new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(VMxErrorCodes.E_OK), true);
        }

        /// <summary>
        /// Loads a project into a cleaned machine. The steps run in order: clean the process,
        /// resolve the full path, check and join the backend, open the project, start the session.
        /// If starting fails, the project is closed and the backend disowned, in that order. The
        /// start result is returned only when both undo steps succeed.
        /// </summary>
        private IVCResult<IVMxErrorInfoV1> LoadSession(string sFileName)
        {
            if (_serviceProvider == null
                || _serviceProvider.BackendService == null
                || _serviceProvider.ProjectService == null
                || _serviceProvider.ErrorService == null
            )
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_NO_ANSWER),
                    false);
            }

            //clean machine
            if (_stateControllerTools == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access state controller tools!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_NO_ANSWER),
                    false);
            }

            if (!_stateControllerTools.Clean())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Process clean failed!");
                SetErrorState();
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_CLEAN_FAILED), false);
            }

            VMxFileSystemHelper fileSystemHelper = new VMxFileSystemHelper();
            // The path is resolved once here, so the version check, the backend join and the
            // project open all see the same absolute file.
            sFileName = fileSystemHelper.GetFullPath(sFileName);

            IVCResult<IVMxErrorInfoV1> joinBackendRes = CheckForAndJoinBackend(sFileName);
            if (!joinBackendRes.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "preparingBackendFailed!");
                return joinBackendRes;
            }

            //LoadMachine
            IVCResult<VMxErrorCodes> openProjectResult = OpenProject(sFileName);
            // OpenProject's own error code is passed on unchanged, so E_PROJECT_NOT_FOUND,
            // E_PROJECT_INVALID or E_NO_ANSWER reach the caller.
            if (!openProjectResult.Succeeded)
            {
                SetErrorState();
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "OpenProject failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        openProjectResult.Value),
                    false);
            }

            IVCResult<IVMxErrorInfoV1> startSessionResult = StartSession();
            if (!startSessionResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartSession failed!");

                // Undoes the open project before the backend is disowned. A failure in either step
                // replaces the start error with its own code and posts E_ERROR.
                if (!_serviceProvider.ProjectService.CloseProject())
                {
                    SetErrorState();
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "CloseProject failed!");
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(
                            VMxErrorCodes.E_CLOSE_PROJECT_FAILED),
                        false);
                }

                if (!_serviceProvider.BackendService.DisownBackend())
                {
                    SetErrorState();
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to unload components!");
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(
                            VMxErrorCodes.E_UNLOAD_COMPONENTS_FAILED),
                        false);
                }

                // This carries E_START_MACHINE_FAILED or E_NO_ANSWER. The caller treats the first
                // as a clean failure and the second as an error.
                return (startSessionResult);
            }

            return new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(VMxErrorCodes.E_OK), true);
        }

        /// <summary>
        /// Starts the machine, then loads the project's work data. These two results decide which
        /// code OpenSessionWithFile sees.
        /// </summary>
        private IVCResult<IVMxErrorInfoV1> StartSession()
        {
            //Start clean
            if (!_stateControllerTools.StartMachine())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "start machine failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_START_MACHINE_FAILED),
                    false);
            }

            if (!LoadProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "load project failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_NO_ANSWER), false);
            }

            return new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(VMxErrorCodes.E_OK), true);
        }

        /// <summary>
        /// Saves the open session. The state becomes E_SAVE_RUNNING, earlier load and save errors
        /// are cleared, and SaveMachine runs. Success and failure both return the state to
        /// E_SESSION_OPENED, and a failed save does not post E_ERROR. The result wraps
        /// SaveMachine's code and success flag.
        /// </summary>
        public IVCResult<IVMxErrorInfoV1> SaveSession()
        {
            if (!SendStateChangeEvent(VMxStateChangeEnum.E_SAVE_SESSION))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR),
                    false);
            }

            // Clearing both error types first means SaveMachine's HasErrorsAndClear check only
            // sees errors raised by this save.
            _serviceProvider.ErrorService.ClearErrors(MWErrorType.E_LOADED);
            _serviceProvider.ErrorService.ClearErrors(MWErrorType.E_SAVE_ERROR);

            IVCResult<VMxErrorCodes> saveMachine = SaveMachine();
            if (!saveMachine.Succeeded)
            {
                if (!SendStateChangeEvent(VMxStateChangeEnum.E_SESSION_SAVE_FAILED))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(
                            VMxErrorCodes.E_INTERNAL_ERROR),
                        false);
                }
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SaveMachine failed!");
            }
            else
            {
                // A good save returns to the opened state and says so.
                if (!SendStateChangeEvent(VMxStateChangeEnum.E_SESSION_OPENED))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                    return new VCResult<IVMxErrorInfoV1>(
                        new VCErrorInfo(
                            VMxErrorCodes.E_INTERNAL_ERROR),
                        false);
                }
            }
            // For example, a save that hit filesystem links returns E_FILE_NO_FILESYSTEM_LINKS
            // with false, while the machine state is back to E_SESSION_OPENED.
            return new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(saveMachine.Value), saveMachine.Succeeded);
        }

        /// <summary>
        /// Only two event types are acted on, and all others are ignored. Activation runs
        /// LoadApplication, whose bool result is discarded. An error event first sets the error
        /// state and then stops the offending component and scheduling.
        /// </summary>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (args == null || args.Event == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.SEND_TRIGGER_ACTIVATE_EVENT:
                    LoadApplication();
                    break;
                case VMxEventTypeEnum.SEND_ERROR_EVENT:
                    SetErrorState();
                    HandleErrorEvent(args.Event);
                    break;
            }
        }

        /// <summary>
        /// A ControllerId of 0 names no component, so only scheduling is stopped. Any other id
        /// marks that component as E_STOPPED first. Scheduling is stopped only while it is active.
        /// </summary>
        private void HandleErrorEvent(IVMxEventV1 receivedEvent)
        {
            if (receivedEvent == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "event is null --> can't handle it!");
                return;
            }
            if (_serviceProvider == null || _serviceProvider.ComponentService == null
                || _backendServiceProvider == null || _backendServiceProvider.SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "services unavailable!");
                return;
            }

            if (receivedEvent.ControllerId != 0)
            {
                // The component's Info is cast with 'as' to MWComponentInfo, and its status is
                // then written directly.
                MWComponentInfo compInfo = (_serviceProvider.ComponentService.GetComponentList().GetComponentById(receivedEvent.ControllerId).Info as MWComponentInfo);
                compInfo.Status = VMxComponentStatusEnum.E_STOPPED;
            }

            if (_backendServiceProvider.SchedulingService.IsActive)
            {
                _backendServiceProvider.SchedulingService.StopScheduling();
            }
        }

        /// <summary>
        /// Closes the session. The state becomes E_CLOSE_SESSION_RUNNING, then the project is
        /// closed, components are stopped if a backend is joined, and the 3D license is freed. The
        /// backend is disowned and E_CLOSED_SESSION is sent. Failures before the final state change
        /// post E_ERROR. Without a joined backend, the method returns success after the
        /// closed-state event, whatever that event's own result.
        /// </summary>
        public IVCResult<IVMxErrorInfoV1> CloseSession()
        {
            if (!SendStateChangeEvent(VMxStateChangeEnum.E_CLOSE_SESSION))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR),
                    false);
            }

            if (_serviceProvider == null
                || _serviceProvider.BackendService == null
                || _serviceProvider.ProjectService == null
                || _serviceProvider.OACommService == null
                || _serviceProvider.ComponentService == null
            )
            {
                SetErrorState();
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_NO_ANSWER),
                    false);
            }

            if (!_serviceProvider.ProjectService.CloseProject())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "CloseProject failed!");
                SetErrorState();
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_CLOSE_PROJECT_FAILED),
                    false);
            }

            // With no backend joined there are no components to stop.
            if (_serviceProvider.BackendService.HasJoinedBackend() && !_serviceProvider.ComponentService.StopComponents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StopComponents failed!");
                SetErrorState();
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_CLOSE_PROJECT_FAILED),
                    false);
            }

            // Called whether or not LoadProjectFile ever granted the 3D license, and its result
            // does not affect closing.
            Free3DLicense();

            // The same joined-backend test decides whether disowning is needed. With no backend
            // there is nothing to unload, so the session is closed here.
            if (!_serviceProvider.BackendService.HasJoinedBackend())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "No backend joined, dont need to disown!");
                SendStateChangeEvent(VMxStateChangeEnum.E_CLOSED_SESSION);
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_OK), true);
            }

            if (!_serviceProvider.BackendService.DisownBackend())
            {
                SetErrorState();
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to unload components!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_UNLOAD_COMPONENTS_FAILED),
                    false);
            }

            if (!SendStateChangeEvent(VMxStateChangeEnum.E_CLOSED_SESSION))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR),
                    false);
            }

            return new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(VMxErrorCodes.E_OK), true);
        }

        /// <summary>
        /// Runs a reset: the state goes to E_RESET_RUNNING, the procedure named by resetType is
        /// executed, then E_RESETED maps the state to E_SIMULATION_RUNNING. If the procedure fails,
        /// E_NO_ANSWER is returned and the state stays E_RESET_RUNNING, because no E_ERROR is
        /// posted.
        /// </summary>
        public IVCResult<IVMxErrorInfoV1> Reset(string resetType)
        {
            if (!SendStateChangeEvent(VMxStateChangeEnum.E_RESET))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR),
                    false);
            }

            if (_serviceProvider == null || _serviceProvider.ProcedureService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access procedure service!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR),
                    false);
            }

            // resetType is passed as-is as the procedure name, so it must match a procedure known
            // to the procedure service.
            if (!_serviceProvider.ProcedureService.ExecuteProcedure(resetType))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ExecuteProcedure (NcuResetProcedure) failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_NO_ANSWER),
                    false);
            }

            if (!SendStateChangeEvent(VMxStateChangeEnum.E_RESETED))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "State Change failed!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_INTERNAL_ERROR),
                    false);
            }

            return new VCResult<IVMxErrorInfoV1>(new VCErrorInfo(VMxErrorCodes.E_OK), true);
        }

        /// <summary>
        /// Loads the project's work data into the machine. Each event is sent and acknowledged
        /// before the next step runs. The load-work-data trigger comes first, then the data is
        /// loaded from the project path. The 3D license is requested when the memory card has a 3D
        /// model, and then the memory data is initialised. A refused 3D license is only logged and
        /// does not stop loading.
        /// </summary>
        private bool LoadProjectFile()
        {
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Entering LoadMachine");
            if (_backendServiceProvider?.WorkDataService == null || _serviceProvider?.BackendService == null || _serviceProvider?.ProjectService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return false;
            }

            if (!_stateControllerTools.SendEventAndWaitForAcknowledge(VMxEventTypeEnum.SEND_TRIGGER_LOADWORKDATA_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send event failed!");
                return false;
            }

            if (!_backendServiceProvider.WorkDataService.LoadWorkData(_serviceProvider.ProjectService.GetProjectFilePath()))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "LoadWorkData failed!");
                return false;
            }

            if (_serviceProvider.BackendService.HasMemoryCard3DModell())
            {
                Set3DLicense();
            }

            //Load machine mem data
            if (!_stateControllerTools.SendEventAndWaitForAcknowledge(VMxEventTypeEnum.SEND_TRIGGER_INIT_MACHINE_MEM_DATA_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send event failed!");
                return false;
            }
            // After loading, the machine data matches the file, so the project is marked clean.
            _serviceProvider.ProjectService.ProjectState.MarkAsClean();
            return true;
        }

        /// <summary>
        /// Grants the optional 3D feature license. The bool result reports whether the service was
        /// reachable and the grant succeeded.
        /// </summary>
        private bool Set3DLicense()
        {
            if (_serviceProvider?.LicenseService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get license service!");
                return false;
            }

            if (!_serviceProvider.LicenseService.GrantOptionalLicense(VMxOptionalLicenseTypeEnum.E_VSIM_FEATUREID_3D))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't grant license!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the optional 3D feature license. False means the license service is missing or
        /// the release failed.
        /// </summary>
        private bool Free3DLicense()
        {
            if (_serviceProvider?.LicenseService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get license service!");
                return false;
            }

            return _serviceProvider.LicenseService.FreeOptionalLicense(VMxOptionalLicenseTypeEnum.E_VSIM_FEATUREID_3D);
        }

        /// <summary>
        /// Saves work data through a shadow copy. The project file is copied to its path plus "_~"
        /// (for example plant.vcp to plant.vcp_~), the work data is written into that copy, and the
        /// copy is moved over the original. The original file is replaced only once the save into
        /// the shadow succeeded. The SAVE_WORK_DATA_OK event then completes the handshake begun by
        /// SEND_SAVE_WORK_DATA_EVENT.
        /// </summary>
        private IVCResult<VMxErrorCodes> SaveMachine()
        {
            VMxBTracer.Trace(
                SLBTraceLevelProvider.Inf(),
                "Entering SaveMachine");

            if (_backendServiceProvider == null || _backendServiceProvider.WorkDataService == null
                || _serviceProvider == null || _serviceProvider.ErrorService == null || _serviceProvider.ProjectService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_INTERNAL_ERROR, false);
            }

            //Input event
            if (!_stateControllerTools.SendEventAndWaitForAcknowledge(VMxEventTypeEnum.SEND_SAVE_WORK_DATA_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send event failed!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            SUFileHelper shadowProjectHelper;

            string strShadowProjectFile = _serviceProvider.ProjectService.GetProjectFilePath() + "_~";
            SUFileHelper projectFileHelper = new SUFileHelper(_serviceProvider.ProjectService.GetProjectFilePath());

            shadowProjectHelper = new SUFileHelper(strShadowProjectFile);
            // The copy overwrites any shadow file left from an earlier save.
            if (!projectFileHelper.CopyTo(shadowProjectHelper.Path, true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SaveWorkData failed! Could not create shadow project file.");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }
            if (!shadowProjectHelper.SetReadAccess(false))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SaveWorkData failed! Could not set read access to shadow project file.");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            if (!_backendServiceProvider.WorkDataService.SaveWorkData(shadowProjectHelper.Path))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SaveWorkData failed!");
                // Save errors recorded during SaveWorkData mean filesystem links were found.
                // HasErrorsAndClear removes them, so they don't carry over into the next save.
                if (_serviceProvider.ErrorService.HasErrorsAndClear(MWErrorType.E_SAVE_ERROR))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "filesystem links detected!");
                    ClearShadowProject(ref shadowProjectHelper);
                    return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_FILE_NO_FILESYSTEM_LINKS, false);
                }

                ClearShadowProject(ref shadowProjectHelper);
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_SAVE_WORK_DATA_FAILED, false);
            }

            // The move replaces the original file with the saved shadow. If it fails,
            // E_MOVE_SOURCE_TO_DEST_FAILED is returned and the shadow file is not deleted here.
            if (!shadowProjectHelper.MoveTo(projectFileHelper.Path, true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SaveWorkData failed!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_MOVE_SOURCE_TO_DEST_FAILED, false);
            }

            if (!_stateControllerTools.SendEventAndWaitForAcknowledge(VMxEventTypeEnum.SEND_SAVE_WORK_DATA_OK_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send event failed!");
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            // Marks the project clean only after the file was replaced and the OK event
            // acknowledged.
            _serviceProvider.ProjectService.ProjectState.MarkAsClean();

            return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_OK, true);
        }

        /// <summary>
        /// Deletes the shadow file, then still sends SEND_SAVE_WORK_DATA_OK_EVENT so the save
        /// handshake is closed on the failure paths. Both failures are only logged.
        /// </summary>
        private void ClearShadowProject(ref SUFileHelper fileHelper)
        {
            if (!fileHelper.Delete())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Delete failed!");
            }

            if (!_stateControllerTools.SendEventAndWaitForAcknowledge(VMxEventTypeEnum.SEND_SAVE_WORK_DATA_OK_EVENT))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send event failed!");
            }
        }

        /// <summary>
        /// Moves the machine to E_ERROR_OCCURRED when the event service is reachable. The send
        /// result is discarded.
        /// </summary>
        private void SetErrorState()
        {
            SendStateChangeEvent(VMxStateChangeEnum.E_ERROR);
        }

        /// <summary>
        /// Pauses the scheduler once. If the stored wait strategy is already paused, the call
        /// returns without pausing again. The strategy is set to paused only after the scheduler
        /// paused, so a failed pause keeps the previous speed.
        /// </summary>
        private void PauseScheduling()
        {
            if (_backendServiceProvider?.SchedulingService == null ||
                _serviceProvider?.NCUPerformanceService == null) //if sim is not made active yet we can skip this
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return;
            }

            if(_serviceProvider.NCUPerformanceService.SchedulingWaitStrategy == VMxSchedulingVelocityEnum.E_SIMULATE_PAUSED)
            {
                return;
            }

            if (!_backendServiceProvider.SchedulingService.PauseScheduling())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "PauseScheduling failed!");
                return;
            }

            _serviceProvider.NCUPerformanceService.SchedulingWaitStrategy = VMxSchedulingVelocityEnum.E_SIMULATE_PAUSED;
        }

        /// <summary>
        /// Prepares the main application. It grants the license, enables engineering mode when that
        /// license is in use, and rejects the active simulation setting reported by the tools. It
        /// then reports the application as loaded. Each failure sends its own unlicensed or
        /// load-error event, and the final event's result becomes the return value.
        /// </summary>
        private bool LoadApplication()
        {
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "Entering LoadApplication");

            if (_serviceProvider == null || 
                _stateControllerTools == null || 
                _serviceProvider.LicenseService == null || 
                _serviceProvider.ErrorService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access services!");
                return false;
            }

            // First: Get license
            if (!_serviceProvider.LicenseService.GrantLicense())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't grant licence!");
                _stateControllerTools.SendUnlicensedEvent();
                return false;
            }

            if (_serviceProvider.LicenseService.CheckIfLicenseIsUsed(VMxBasicLicenseTypeEnum.VSIM_FEATUREID_ENGINEERING))
            {
                if (!_serviceProvider.OACommService.OAStation.SetEngineeringEnabledValue(true))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "setting engineering mode failed.");
                    _stateControllerTools.SendErrorOccurredLoadApplicationEvent();
                    return false;
                }
            }

            // An active setting here is refused, and the other application is also asked to stop.
            if (_stateControllerTools.IsS7DOSSimulationActive())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid S7DOS communication setting.");
                _stateControllerTools.SendErrorOccurredLoadApplicationEvent();
                RequestCloseAnotherApp();
                return false;
            }

            return _stateControllerTools.SendMainApplicationLoadedEvent();
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by Close, where stateInfo is null. In
        /// borrow-services mode it first waits for the other application, terminating it on
        /// timeout, and then invokes the shutdown action.
        /// </summary>
        private void ExecuteShutDown(object stateInfo)
        {
            if (_shutDownAction == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access shutdownAction!");
                return;
            }

            if (_mwMode == MWModeEnum.E_SIMULATION_BORROW_SERVICES)
            {
                WaitForCloseAnotherAppOrTerminateIfTimeoutReached();
            }

            _shutDownAction.Invoke();
        }

        /// <summary>
        /// Allowed only when the session is closed or in error; any other state, including
        /// transitional ones, is refused with E_NO_ANSWER. On success, shutdown is queued and E_OK
        /// is returned before it has run.
        /// </summary>
        public IVCResult<IVMxErrorInfoV1> Close()
        {
            if(_machineState != MWMachineStateEnum.E_SESSION_CLOSED && _machineState != MWMachineStateEnum.E_ERROR_OCCURRED)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Close was called but we have still a project open!");
                return new VCResult<IVMxErrorInfoV1>(
                    new VCErrorInfo(
                        VMxErrorCodes.E_NO_ANSWER),
                    false);
            }

            // QueueUserWorkItem is used without a state argument, so ExecuteShutDown receives
            // null.
            ThreadPool.QueueUserWorkItem(ExecuteShutDown);
            return new VCResult<IVMxErrorInfoV1>(
                new VCErrorInfo(
                    VMxErrorCodes.E_OK),true);
        }

        /// <summary>
        /// Returns true once the stop request has been passed to the state operation callback, not
        /// once the other application has stopped.
        /// </summary>
        private bool RequestCloseAnotherApp()
        {
            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "sending the stop request to the other application!");

            if (_serviceProvider?.StateOperationManager?.Callback == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not request to stop another application!");
                return false;
            }

            _serviceProvider.StateOperationManager.Callback.RequestStopApplication();
            return true;
        }

        /// <summary>
        /// If WaitForClose returns false, the other application did not close within the helper's
        /// wait, so it is terminated.
        /// </summary>
        private void WaitForCloseAnotherAppOrTerminateIfTimeoutReached()
        {
            if (_anotherAppHelper == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can not access another app!");
                return;
            }

            if (!_anotherAppHelper.WaitForClose())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Another app did not terminate in the max allowed amount of time!\nTerminating it!");
                _anotherAppHelper.Terminate();
            }
        }

        /// <summary>
        /// Opens a project at newFile, first creating it from the template when the path differs
        /// from the current project. The new file is written over with the template, its read
        /// access is set, and the joined backend's versions are stamped into it. When the paths
        /// compare equal, the current project is just opened again without copying.
        /// </summary>
        public bool PrepareNewFile(string newFile)
        {
            VMxFileSystemHelper fileSystemHelper = new VMxFileSystemHelper();
            if (!fileSystemHelper.ComparePathes(newFile, _serviceProvider.ProjectService.GetProjectFilePath()))
            {
                SUFileHelper templateProjectHelper = new SUFileHelper(VMxPathHelper.GetProjectTemplateFilePath());
                SUFileHelper newFileHelper = new SUFileHelper(newFile);
                if (!templateProjectHelper.CopyTo(newFileHelper.Path, true))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "PrepareSave could not copy file: {0}!", VMxPathHelper.GetProjectTemplateFilePath());
                    return false;
                }
                if (!newFileHelper.SetReadAccess(false))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(),
                        "PrepareSave could not set read access to file: {0}!", VMxPathHelper.GetProjectTemplateFilePath());
                    return false;
                }

                // Stamping needs a joined backend, so a new file can't be prepared while no
                // backend is joined.
                if (!SetVersionInVcp(newFile))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "failed to set versions in vcp!");
                    return false;
                }
            }
            return _serviceProvider.ProjectService.OpenProject(newFile);
        }

        /// <summary>
        /// Writes the joined backend's identity into the project file, then its display version.
        /// CheckForAndJoinBackend reads these values back the next time this file is opened. If the
        /// display version can't be fetched, false is returned after the identity has already been
        /// written.
        /// </summary>
        private bool SetVersionInVcp(string strProjectFilePath)
        {
            if (!_serviceProvider.BackendService.HasJoinedBackend())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no Backend instantiated!");
                return false;
            }

            if (!_serviceProvider.ProjectService.SetVcpVersion(strProjectFilePath,
                _serviceProvider.BackendService.CurrentlySelectedBackendInfo))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "can't write version to vcp file!");
                return false;
            }

            IVCResult<string> displayVersionResult =
                _serviceProvider.BackendService.GetCurrentlySelectedBackendDisplayVersion();

            if (!displayVersionResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "could not get the display version of the currently selected backend!");
                return false;
            }

            if (!_serviceProvider.ProjectService.SetVcpDisplayVersion(strProjectFilePath,
                displayVersionResult.Value))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "can't write display version to vcp file!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the file in three steps, each with its own code. A missing file gives
        /// E_PROJECT_NOT_FOUND and an invalid one gives E_PROJECT_INVALID, logged only at info
        /// level. A failed open gives E_NO_ANSWER. A project opened here starts out marked clean.
        /// </summary>
        private IVCResult<VMxErrorCodes> OpenProject(string strProjectFilePath)
        {
            if (!File.Exists(strProjectFilePath))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "OpenProject failed -> file not exists: {0}!", strProjectFilePath);
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_PROJECT_NOT_FOUND, false);
            }

            if (!_serviceProvider.ProjectService.IsValidProjectFile(strProjectFilePath))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "OpenProject canceled -> file not valid: {0}!", strProjectFilePath);
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_PROJECT_INVALID, false);
            }

            if (!_serviceProvider.ProjectService.OpenProject(strProjectFilePath))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "OpenProject failed -> file: {0}!", strProjectFilePath);
                return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_NO_ANSWER, false);
            }

            _serviceProvider.ProjectService.ProjectState.MarkAsClean();
            return new VCResult<VMxErrorCodes>(VMxErrorCodes.E_OK, true);
        }

        /// <summary>
        /// In borrow-services mode, this only asks the other application to stop and does not
        /// invoke the shutdown action here. Otherwise the action runs synchronously on the caller's
        /// thread, unlike Close, which queues it and checks the state first.
        /// </summary>
        public bool ShutdownApplication()
        {
            if(_mwMode == MWModeEnum.E_SIMULATION_BORROW_SERVICES)
            {
                return RequestCloseAnotherApp();
            }

            if(_shutDownAction == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no shutdown action!");
                return false;
            }

            _shutDownAction.Invoke();
            return true;
        }
    }
}
