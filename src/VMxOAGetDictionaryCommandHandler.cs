/*
 * Answers dictionary lookups, both for OA clients over the command channel and for direct callers.
 * HandleCommand checks the responder, the command and its name, then lets
 * VMxOAGetDictionaryCommandTool pick out the entry name. It hands that name, together with the
 * open-project check and the public-visibility check, to the shared VMxOAGetDictionaryInfoCommand.
 * The outcome goes back through IResponse, either as a failure detail or as the seven return
 * parameters built by CreateParameterListFromRecord. GetRecord runs the same lookup for the two
 * direct methods but returns the record instead of answering, and only the variant that ignores
 * visibility leaves out the public check.
 */
using System.Collections.Generic;
using System.Globalization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Handles VC_OA_GETDICTIONARYID and VC_OA_GETDICTIONARYINFO (and their direct calls of
    /// IVMxOACommandServiceV1): VMxOAGetDictionaryCommandTool reads the entry name,
    /// VMxOAGetDictionaryInfoCommand finds the record (registering pattern matches, following
    /// links). Both commands answer the same record parameters: VC_CMD_PARAM_RETURN_ID (uint32),
    /// _SHMNAME (string), _OFFSET (uint32), _TYPE, _ACCESS, _SOURCE (enum member names) and
    /// _ENTRYNAME (the name of the record found, the target for a link). Only a project with an
    /// open file has catalogs, and OA clients see public records only.
    /// </summary>
    public class VMxOAGetDictionaryCommandHandler : IMWOACommand
    {
        private readonly IResponse _sendResponse;
        private readonly IMWServiceProvider _serviceProvider;
        /// <summary>
        /// Built once in the constructor and shared by the command path and GetRecord.
        /// </summary>
        private readonly VMxOAGetDictionaryInfoCommand _getDictionaryInfoCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOAGetDictionaryCommandHandler"/> class.
        /// </summary>
        public VMxOAGetDictionaryCommandHandler(IResponse sendResponse, IMWServiceProvider serviceProvider)
        {
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
            _getDictionaryInfoCommand = new VMxOAGetDictionaryInfoCommand(serviceProvider);
        }

        /// <summary>
        /// Answers the record of the entry named by parameter 0 (VC_OA_CMD_PARAM_ENTRYNAME).
        /// </summary>
        public bool HandleCommand(command receivedCommand)
        {
            // Checked first because every later failure is answered through this responder.
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }
            // Both command names get the same handling and the same answer.
            if (receivedCommand.name != VMxOACommandDefinitions.GetDictionaryIdCommandName &&
                receivedCommand.name != VMxOACommandDefinitions.GetDictionaryInfoCommandName)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid command: " + receivedCommand.name);
                return false;
            }

            var commandTool = new VMxOAGetDictionaryCommandTool(receivedCommand);
            if (!commandTool.Result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid parameter!");
                // When parsing fails, the tool's result value is the detail text sent with the
                // failed answer.
                _sendResponse.SendResponse(receivedCommand, commandTool.Result.Value, false);
                return false;
            }

            // The first item of the returned pair is the record result and the second is the
            // detail text; the two check delegates are handed to the lookup.
            var result = _getDictionaryInfoCommand.ExecuteGetDictionaryCommand(commandTool.EntryName, CheckProjectIsOpen, CheckRecordIsPublic);
            // A result that reports success but carries no record is treated as a failure too.
            if (!result.Item1.Succeeded || result.Item1.Value == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get dictionary entry {0}!", commandTool.EntryName);
                _sendResponse.SendResponse(receivedCommand, result.Item2, false);
                return false;
            }

            // The answer's return value becomes the return value of HandleCommand.
            return _sendResponse.SendResponseWithReturnValues(receivedCommand, CreateParameterListFromRecord(result.Item1.Value), true);
        }

        /// <summary>
        /// Record of a public dictionary entry.
        /// </summary>
        public IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdCommand(string entryName)
        {
            return GetRecord(entryName, CheckRecordIsPublic);
        }

        /// <summary>
        /// Record of a dictionary entry, whatever its visibility.
        /// </summary>
        public IVCResult<IVMxOADictionaryRecordV1> GetDictionaryIdIgnoreVisibilityCommand(string entryName)
        {
            // Passes null as the constraint, so no visibility check is handed to the lookup.
            return GetRecord(entryName, null);
        }

        private IVCResult<IVMxOADictionaryRecordV1> GetRecord(string entryName, System.Func<IVMxOADictionaryRecordV1, IVCResult<string>> searchResultConstraint)
        {
            // The detail text in Item2 only goes to the trace; a direct caller sees just a failed
            // result.
            var result = _getDictionaryInfoCommand.ExecuteGetDictionaryCommand(entryName, CheckProjectIsOpen, searchResultConstraint);
            if (!result.Item1.Succeeded || result.Item1.Value == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get dictionary entry {0}: {1}", entryName, result.Item2);
                return new VCResult<IVMxOADictionaryRecordV1>();
            }

            return new VCResult<IVMxOADictionaryRecordV1>(result.Item1.Value, true);
        }

        /// <summary>
        /// Returns a detail text: the internal-error detail when no project service is reachable,
        /// the no-project-open detail when it has no project file, and the success value otherwise.
        /// </summary>
        private IVCResult<string> CheckProjectIsOpen()
        {
            if (_serviceProvider?.ProjectService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service!");
                return new VCResult<string>(VMxOACommandDefinitions.ParamResultDetailsInternalError, false);
            }
            if (!_serviceProvider.ProjectService.HasProjectFile())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No project open");
                return new VCResult<string>(VMxOACommandDefinitions.ParamResultDetailsNoProjectOpen, false);
            }

            return new VCResult<string>(VMxOACommandDefinitions.ParamResultValueSuccess, true);
        }

        /// <summary>
        /// A record an OA client may not see is answered as unknown.
        /// </summary>
        private static IVCResult<string> CheckRecordIsPublic(IVMxOADictionaryRecordV1 record)
        {
            // A hidden record gets the same detail as a missing one, so an OA client can't tell
            // them apart; a null record is also answered as unknown.
            if (record == null || record.Visibility != VMxOAVisibilityEnum.Public)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Dictionary entry is not public!");
                return new VCResult<string>(VMxOACommandDefinitions.ParamResultDetailsUnknownDictElement, false);
            }

            return new VCResult<string>(VMxOACommandDefinitions.ParamResultValueSuccess, true);
        }

        /// <summary>
        /// Numbers are formatted with the invariant culture so the text does not depend on machine
        /// settings. The enum fields use ToString, which gives member names for defined values.
        /// </summary>
        private static List<parameter> CreateParameterListFromRecord(IVMxOADictionaryRecordV1 record)
        {
            return new List<parameter>
            {
                CreateParameter(VMxOACommandDefinitions.ParamReturnID, VMxOACommandDefinitions.ParamTypeUInt32, record.UniqueID.ToString(CultureInfo.InvariantCulture)),
                CreateParameter(VMxOACommandDefinitions.ParamReturnShmName, VMxOACommandDefinitions.ParamTypeString, record.SharedMemoryName),
                CreateParameter(VMxOACommandDefinitions.ParamReturnOffset, VMxOACommandDefinitions.ParamTypeUInt32, record.Offset.ToString(CultureInfo.InvariantCulture)),
                CreateParameter(VMxOACommandDefinitions.ParamReturnType, VMxOACommandDefinitions.ParamTypeString, record.DataType.ToString()),
                CreateParameter(VMxOACommandDefinitions.ParamReturnAccess, VMxOACommandDefinitions.ParamTypeString, record.Access.ToString()),
                CreateParameter(VMxOACommandDefinitions.ParamReturnSource, VMxOACommandDefinitions.ParamTypeString, record.Source.ToString()),
                CreateParameter(VMxOACommandDefinitions.ParamReturnEntryName, VMxOACommandDefinitions.ParamTypeString, record.Name),
            };
        }

        private static parameter CreateParameter(string name, string type, string value)
        {
            return new parameter { name = name, type = type, Value = value };
        }
    }
}
