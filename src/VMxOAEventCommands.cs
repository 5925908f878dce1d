/*
 * Dispatches four OA event commands from the simulation by name and answers each through the
 * injected response sender. Each handler first checks that it can reply and that the services it
 * needs exist; if not, it returns false without replying. After that, every failed check sends a
 * failure response with a return-details code and still returns false. Registering replaces the
 * event set held by the OA communication service and flags the OA station, and unregistering
 * clears both. Waiting and continuing succeed only while a valid event set is registered, so
 * registration has to come first.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;


namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// This class handles following OA event commands from the simulation: 
    /// VC_OA_CONTINUESIMULATION
    /// VC_OA_REGISTERFOREVENTS
    /// VC_OA_UNREGISTEREVENTS 
    /// VC_OA_WAITFOREVENTS
    /// </summary>
    internal class VMxOAEventCommands : IMWOACommand
    {
        /// <summary>
        /// Sender for replies to the simulation; when it is null, every handler returns false
        /// without replying, since no failure response could be sent.
        /// </summary>
        private readonly IResponse _sendResponse;
        /// <summary>
        /// Gives access to the project, OA communication, session state and scheduling services;
        /// each handler checks the members it uses for null before touching them.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="sendResponse"></param>
        public VMxOAEventCommands(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            // Neither argument is checked here; a null sender or provider is accepted and only
            // detected later, inside each command handler.
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Esecutes an incoming command. 
        /// </summary>
        /// <param name="receivedCommand"></param>
        public bool HandleCommand(command receivedCommand)
        {
            // A null command gets no response, because there is nothing to reply to; only a trace
            // is written.
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }

            bool retValue = false;
            // Names are compared exactly, including case. The result is whatever the matching
            // handler returns; an unknown name leaves it false and sends no reply at all.
            switch (receivedCommand.name)
            {
                case "VC_OA_CONTINUESIMULATION": retValue = HandleContinueSimulationCommand(receivedCommand); break;
                case "VC_OA_REGISTERFOREVENTS": retValue = HandleRegisterForEventsCommand(receivedCommand); break;
                case "VC_OA_UNREGISTEREVENTS": retValue = HandleUnregisterCommand(receivedCommand); break;
                case "VC_OA_WAITFOREVENTS": retValue = HandleWaitForEventsCommand(receivedCommand); break;
                default:
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid command: " + receivedCommand.name);
                    break;
            }

            return retValue;                        
        }

        private bool HandleRegisterForEventsCommand(command registerForEventsCommand)
        {
            if (this._sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (this._serviceProvider == null || this._serviceProvider.ProjectService == null
                || this._serviceProvider.OACommService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No service provider!");
                return false;
            }

            // The event list must be parameter 0 under the expected name. This is checked before
            // the project check, so a missing list reports an invalid parameter even when no
            // project is open.
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(registerForEventsCommand, 0, "VC_OA_CMD_PARAM_EVENT_LIST"))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No parameter available!");
                _sendResponse.SendResponse(registerForEventsCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // The project service is cast to the V1 interface to reach HasProjectFile; the same
            // cast is used by every handler.
            if (!((Interfaces.IVMxProjectServiceV1)_serviceProvider.ProjectService).HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no project open");
                _sendResponse.SendResponse(registerForEventsCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            var paramHelper = new VMxOAParamHelper(registerForEventsCommand.parameter[0]);

            // The list parameter is parsed into unsigned 64-bit event identifiers; a parse failure
            // reports the same invalid-parameter code as a missing list.
            var eventResult = paramHelper.GetUInt64List();
            if (!eventResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Event parameter invalid");
                _sendResponse.SendResponse(registerForEventsCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            var events = new VMxOAEventCollection(eventResult.Value);
            // The new collection must report that it has events and that all are valid; otherwise
            // the unknown-event code is sent and the registered set stays unchanged.
            if (!events.HasEventsAndAllAreValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), " at least one event is unknown");
                _sendResponse.SendResponse(registerForEventsCommand, "VC_CMD_RETDETAILS_UNKNOWN_EVENT", false);
                return false;
            }

            // Existing registrations are cleared before inserting, so a new registration replaces
            // the previous set rather than adding to it; if the insert then fails, the old set is
            // already gone.
            _serviceProvider.OACommService.RegisteredEvents.RemoveAll();
            if (!_serviceProvider.OACommService.RegisteredEvents.Insert(events))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), " inserting events into registeredEvents collection failed");
                _sendResponse.SendResponse(registerForEventsCommand, "VC_CMD_RETDETAILS_UNKNOWN_EVENT", false);
                return false;
            }

            // The station flag is set only after the events are stored. Its failure and an insert
            // failure both reuse the unknown-event code.
            if (!_serviceProvider.OACommService.OAStation.SetHasRegisteredEvents(true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), " setting HasRegisteredEvents failed");
                _sendResponse.SendResponse(registerForEventsCommand, "VC_CMD_RETDETAILS_UNKNOWN_EVENT", false);
                return false;
            }

            // On success, the return value is whatever the sender reports for the reply.
            return _sendResponse.SendResponse(registerForEventsCommand, true);
        }

        private bool HandleUnregisterCommand(command unregisterCommand)
        {
            if (this._sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (this._serviceProvider == null || this._serviceProvider.OACommService == null
                || this._serviceProvider.ProjectService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No service provider!");
                return false;
            }

            if (!((Interfaces.IVMxProjectServiceV1)_serviceProvider.ProjectService).HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no project open");
                _sendResponse.SendResponse(unregisterCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            // Failures here and in the station flag below are only traced: the command still
            // answers with success, so the simulation is never told that unregistering partly
            // failed.
            if (!this._serviceProvider.OACommService.UnregisterAllEvents())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "can't unregister events");
            }

            if (!_serviceProvider.OACommService.OAStation.SetHasRegisteredEvents(false))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), " setting HasRegisteredEvents failed");
            }

            return _sendResponse.SendResponse(unregisterCommand, true);
        }

        private bool HandleWaitForEventsCommand(command receivedCommand)
        {
            if (this._sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (this._serviceProvider == null || this._serviceProvider.SessionStateController == null
                || this._serviceProvider.OACommService == null || this._serviceProvider.BackendServiceProvider == null
                || this._serviceProvider.BackendServiceProvider.SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No service provider!");
                return false;
            }

            if (!((Interfaces.IVMxProjectServiceV1)_serviceProvider.ProjectService).HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no project open");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            // Checks run in a fixed order: project, machine error state, scheduler active,
            // registered events. The first one that fails decides the return-details code.
            if (this._serviceProvider.SessionStateController.MachineInErrorState)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "machine in error state");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_INTERRUPTED", false);
                return false;
            }

            if (!this._serviceProvider.BackendServiceProvider.SchedulingService.IsActive)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "simulation not started");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            if (!_serviceProvider.OACommService.RegisteredEvents.HasEventsAndAllAreValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no valid events registered");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_NO_EVENTS", false);
                return false;
            }

            // Success is sent as soon as all checks pass; nothing in this method waits for an
            // event to occur.
            return _sendResponse.SendResponse(receivedCommand, true);
        }

        private bool HandleContinueSimulationCommand(command receivedCommand)
        {
            if (this._sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (this._serviceProvider == null || this._serviceProvider.ProjectService == null
                || this._serviceProvider.OACommService == null || this._serviceProvider.BackendServiceProvider == null
                || this._serviceProvider.BackendServiceProvider.SchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No service provider!");
                return false;
            }

            if (!((Interfaces.IVMxProjectServiceV1)_serviceProvider.ProjectService).HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no project open");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_NO_PROJECT_OPEN", false);
                return false;
            }

            // Unlike the wait command, this one requires the scheduler to report IsRunning rather
            // than IsActive, and it does not check the machine error state.
            if (!this._serviceProvider.BackendServiceProvider.SchedulingService.IsRunning)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "simulation running");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_SIM_NOT_RUNNING", false);
                return false;
            }

            // Events from an earlier register command must still be present; after an unregister
            // command, this fails with the no-events code.
            if (!_serviceProvider.OACommService.RegisteredEvents.HasEventsAndAllAreValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no valid events registered");
                _sendResponse.SendResponse(receivedCommand, "VC_CMD_RETDETAILS_NO_EVENTS", false);
                return false;
            }

            return _sendResponse.SendResponse(receivedCommand, true);
        }
    }
}
