/*
 * Receives OA commands over two routes and forwards them to handler objects, each owning one area.
 * The string route, InterpretCommand, switches on the command name and hands the whole command to
 * the handler that owns that name. The typed service route exposes dictionary, session and
 * job-list operations as separate methods. All handlers are built once in the constructor from the
 * same response sink and service provider. Job lists live in a map owned by this class, keyed by
 * ids it assigns itself; because the service runs as a single instance, every caller shares that
 * map.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

// SAF - BTrace
using Siemens.SAF.Libraries.Infrastructure.BTrace;

// Middleware - Interfaces
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;


namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF use this one object for every call, so the handler
    /// fields and the job-list map persist between calls. IncludeExceptionDetailInFaults puts
    /// exception details into the faults returned to clients.
    /// </summary>
    [ServiceBehavior(IgnoreExtensionDataObject=true, 
        InstanceContextMode=InstanceContextMode.Single, 
        IncludeExceptionDetailInFaults=true)]
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class VMxOACommandInterpreter : ICommandInterpreter, IVMxOACommandServiceV1
    {
        /// <summary>
        /// Serves both the set and the get simulation-speed command names in InterpretCommand.
        /// </summary>
        private readonly VMxOASimulationSpeedCommands _getSimulationSpeedCommand;
        private readonly VMxOAWriteNumericValueCommand _writeNumericValueCommand;
        private readonly VMxOAReadNumericValueCommand _readNumericValueCommand;
        private readonly VMxOAStopApplicationCommand _stopApplicationCommand;
        private readonly VMxOAGetDictionaryCommandHandler _getDictionaryCommand;
        /// <summary>
        /// Serves the start, end and register-job-list names on the string route.
        /// StartSessionCommand and EndSessionCommand on the typed route also call it directly.
        /// </summary>
        private readonly VMxOASessionCommandHandler _sessionCommands;
        private readonly VMxOAProjectCommands _projectCommands;
        private readonly VMxOARuntimeCommands _runtimeCommands;
        private readonly VMxOAEventCommands _eventCommands;
        /// <summary>
        /// Used only by the default branch of InterpretCommand. That branch must answer an unknown
        /// command itself because no handler receives it.
        /// </summary>
        private readonly IResponse _sendResponse;
        /// <summary>
        /// The job lists by id. A new list gets the lowest id that is not in use.
        /// </summary>
        private readonly SortedDictionary<uint, IMWOAJobList> _jobLists = new SortedDictionary<uint, IMWOAJobList>();

        /// <summary>
        /// Every handler gets the same sendResponse and serviceProvider; only the session handler
        /// also gets oaClientManager. The fields are readonly and all set here, so the set of
        /// handlers is fixed once the object exists.
        /// </summary>
        public VMxOACommandInterpreter(IResponse sendResponse, IMWServiceProvider serviceProvider, IMWOAClientManager oaClientManager)
        {
            // Init command objects
            _getSimulationSpeedCommand    = new VMxOASimulationSpeedCommands(sendResponse, serviceProvider);
            _writeNumericValueCommand     = new VMxOAWriteNumericValueCommand(sendResponse, serviceProvider);
            _readNumericValueCommand      = new VMxOAReadNumericValueCommand(sendResponse, serviceProvider);
            _getDictionaryCommand         = new VMxOAGetDictionaryCommandHandler(sendResponse, serviceProvider);
            _stopApplicationCommand       = new VMxOAStopApplicationCommand(sendResponse, serviceProvider);
            _sessionCommands              = new VMxOASessionCommandHandler(sendResponse, serviceProvider, oaClientManager);
            _projectCommands              = new VMxOAProjectCommands(sendResponse, serviceProvider);
            _runtimeCommands              = new VMxOARuntimeCommands(sendResponse, serviceProvider);
            _eventCommands                = new VMxOAEventCommands(sendResponse, serviceProvider);

            // Init response object
            _sendResponse = sendResponse;
        }

        #region ICommandInterpreter

        /// <summary>
        /// Interprets the given command and fires the appropriate command handling action
        /// </summary>
        /// <param name="receivedCommand">The command to interpret</param>
        /// <returns>True if valid command</returns>
        public bool InterpretCommand(command receivedCommand)
        {
            // A null command gets no response at all, only a trace, because there is no command to
            // answer; the caller sees false.
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), ">>> New command to interpret: {0}", receivedCommand.name);

            bool retVal = false;
            // The match is exact and case-sensitive, so a name that differs only in case falls
            // through to the default branch. For a known name, the result is whatever its handler
            // returns.
            switch (receivedCommand.name)
            {
                case "VC_OA_STARTSESSION":
                case "VC_OA_ENDSESSION":
                case "VC_OA_REGISTERJOBLIST":
                    retVal = _sessionCommands.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_OPENPROJECT":
                case "VC_OA_CLOSEPROJECT":
                case "VC_OA_SAVEPROJECT":
                case "VC_OA_CREATEPROJECT":
                    retVal = _projectCommands.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_SHUTDOWN":
                case "VC_OA_BOOT":
                case "VC_OA_RESET":
                    retVal = _runtimeCommands.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_CONTINUESIMULATION":
                case "VC_OA_REGISTERFOREVENTS":
                case "VC_OA_UNREGISTEREVENTS":
                case "VC_OA_WAITFOREVENTS":
                    retVal = _eventCommands.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_STOPAPPLICATION":
                    retVal = _stopApplicationCommand.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_GETDICTIONARYID":
                case "VC_OA_GETDICTIONARYINFO":
                    retVal = _getDictionaryCommand.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_READNUMERICVALUE":
                    retVal = _readNumericValueCommand.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_WRITENUMERICVALUE":
                    retVal = _writeNumericValueCommand.HandleCommand(receivedCommand);
                    break;
                case "VC_OA_SET_SIM_SPEED":
                case "VC_OA_GETSIMULATIONSPEED":
                    retVal = _getSimulationSpeedCommand.HandleCommand(receivedCommand);
                    break;
                default:
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid command: " + receivedCommand.name);
                    // An unknown name is answered here with a failure response. retVal keeps its
                    // initial false, so the caller also sees false.
                    _sendResponse.SendResponse(receivedCommand,false);
                    break;
            }

            // Logged for every non-null command, whether it was handled or not.
            VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "... Command {0} has been interpreted, result={1}",
                receivedCommand.name, retVal.ToString());

            return retVal;
        }

        #endregion

        #region IVMxOAV1

        /// <summary>
        /// Interprets the GetDictionaryIdCommand
        /// </summary>
        /// <param name="entryName">The dictionary entry name</param>
        /// <returns>The result</returns>
        public IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdCommand(string entryName)
        {
            // When the handler is absent, this returns a default-constructed result instead of
            // throwing. The other typed methods use the same guard.
            if (_getDictionaryCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command!");
                return new VCResult<IVMxOADictionaryRecordV1>();
            }
            return _getDictionaryCommand.GetDictionaryIdCommand(entryName);
        }

        /// <summary>
        /// Interprets the GetDictionaryIdIgnoreVisibilityCommand
        /// </summary>
        /// <param name="entryName">The dictionary entry name</param>
        /// <returns>The result</returns>
        public IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdIgnoreVisibilityCommand(string entryName)
        {
            if (_getDictionaryCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command!");
                return new VCResult<IVMxOADictionaryRecordV1>();
            }
            return _getDictionaryCommand.GetDictionaryIdIgnoreVisibilityCommand(entryName);
        }

        /// <summary>
        /// Interprets the EndSessionCommand
        /// </summary>
        /// <param name="sessionId">The session id</param>
        /// <returns>True if successful</returns>
        public bool EndSessionCommand(uint sessionId)
        {
            if (_sessionCommands == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command!");
                return false;
            }
            // Goes straight to the session handler and returns its result unchanged.
            return _sessionCommands.EndSessionCommand(sessionId);
        }

        /// <summary>
        /// Interprets the StartSessionCommand
        /// </summary>
        /// <param name="jobListName">The optional joblist name</param>
        /// <returns>The result</returns>
        public IVCResult<uint> StartSessionCommand(string jobListName)
        {
            if (_sessionCommands == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access command!");
                return new VCResult<uint>();
            }

            // Starting a session and registering its job list are two steps. If registration
            // fails, the session from step one is ended again and the caller gets a default
            // result.
            IVCResult<uint> result = _sessionCommands.StartSessionCommand();
            if (!result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't start session!");
                return new VCResult<uint>();
            }

            // result.Value is the new session id. jobListName is forwarded as given, including
            // null.
            if (!_sessionCommands.RegisterJoblistCommand(result.Value, jobListName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't register joblist!");
                // The return value of this clean-up call is ignored; either way, the caller gets
                // the default result.
                _sessionCommands.EndSessionCommand(result.Value);
                return new VCResult<uint>();
            }         

            // On success, the handler's own result object is returned, carrying the session id.
            return result;
        }

        /// <summary>
        /// Interprets the CreateJobListInstance
        /// </summary>
        /// <param name="jobListName">The joblist name.</param>
        /// <param name="jobListSize">The joblist size.</param>
        /// <returns>IVCResult uint</returns>
        public IVCResult<uint> CreateJobListInstance(string jobListName, ulong jobListSize)
        {
            if (_jobLists == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "List for job lists is null!");
                return new VCResult<uint>();
            }

            // The list object is built before an id is chosen. If the insertion below fails, the
            // object is dropped.
            IMWOAJobList jobList = new Middleware.OA.VMxOAJobList(jobListName, jobListSize);
            // The lowest free id: after creating ids 0, 1 and 2 and releasing 1, the next create
            // gets id 1 again.
            uint jobListID = 0;
            // A linear scan from 0, so its cost grows with the ids in use below the first gap.
            // With ids 0 to 4 taken, the loop runs five times and yields 5.
            while (_jobLists.ContainsKey(jobListID))
            {
                jobListID++;
            }

            try
            {
                // The loop above guarantees the key is free. The catch turns any ArgumentException
                // from Add into a default result instead of a fault.
                _jobLists.Add(jobListID, jobList);
            }
            catch (Exception e) when (e is ArgumentNullException || e is ArgumentException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Adding joblist failed: {0}", e.ToString());
                return new VCResult<uint>();
            }

            // The id returned here is the listID that the job-list methods below look up.
            return new VCResult<uint>(jobListID, true);
        }
        /// <summary>
        /// Interprets the ReleaseJobListInstance
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <returns>bool</returns>
        public bool ReleaseJobListInstance(uint listID)
        {
            // ContainsKey is checked before the indexer, so a missing id yields false and a trace
            // rather than a KeyNotFoundException. A key mapped to null counts as missing too.
            // Every job-list method below uses the same guard.
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // Removing the entry frees its id, so the next CreateJobListInstance may reuse it. No
            // method is called on the list object itself.
            return _jobLists.Remove(listID);
        }
        /// <summary>
        /// Interprets the CreateJobList
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <returns>bool</returns>
        public bool CreateJobList(uint listID)
        {
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // The outcome is the job list's own Create result. This class keeps no record of
            // whether a list has been created or closed.
            return _jobLists[listID].Create();
        }
        /// <summary>
        /// Interprets the CloseJobList
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <returns>bool</returns>
        public bool CloseJobList(uint listID)
        {
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // The call goes straight to the list. The entry stays in the map after closing, so the
            // id remains taken until ReleaseJobListInstance.
            return _jobLists[listID].Close();
        }
        /// <summary>
        /// Interprets the ClearJobList
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <returns>bool</returns>
        public bool ClearJobList(uint listID)
        {
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // Clears the content through the list object; the map entry and its id are kept.
            return _jobLists[listID].Clear();
        }
        /// <summary>
        /// Interprets the InsertJobIntoJobList
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <param name="jobID">The job ID.</param>
        /// <returns>bool</returns>
        public bool InsertJobIntoJobList(uint listID, uint jobID)
        {
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // Adds a single job id through the list object, with no check on jobID at this level.
            return _jobLists[listID].InsertJob(jobID);
        }
        /// <summary>
        /// Interprets the SetJobArrayOfJobList
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <param name="jobArray">The job array</param>
        /// <returns>bool</returns>
        public bool SetJobArrayOfJobList(uint listID, uint[] jobArray)
        {
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // The array is forwarded unchanged, including null. Replacing and appending are
            // separate list calls, SetJobArray here and InsertJobArray below.
            return _jobLists[listID].SetJobArray(jobArray);
        }
        /// <summary>
        /// Interprets the InsertJobArrayIntoJobList
        /// </summary>
        /// <param name="listID">The joblist ID.</param>
        /// <param name="jobArray">The job array</param>
        /// <returns>bool</returns>
        public bool InsertJobArrayIntoJobList(uint listID, uint[] jobArray)
        {
            if (_jobLists == null || !_jobLists.ContainsKey(listID) || _jobLists[listID] == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Cant find joblist with id {0}", listID);
                return false;
            }

            // Same lookup as above, then the array is forwarded unchanged to the list's append
            // call.
            return _jobLists[listID].InsertJobArray(jobArray);
        }

        #endregion
    }
}
