/*
 * Turns incoming OA commands into calls on a VMxOASessionCommands object and answers each one
 * through IResponse. The handled commands are start session, end session and register joblist.
 * HandleCommand dispatches by command name to a private handler. That handler checks its
 * dependencies, reads typed parameters by position with VMxOAStaticCommandTools and
 * VMxOAParamHelper, and runs the session operation. It then sends either a positive response or a
 * negative one carrying a details string. Starting a session also checks the client's interface
 * version and takes an optional OA licence, which ending a session gives back. The public
 * StartSessionCommand, EndSessionCommand and RegisterJoblistCommand run the same operations
 * directly, without parameter parsing, licence handling or responses.
 */
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.SVCCOACommLibManaged;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System;
using System.Collections.Generic;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Interprets start and end session commands and handles them.
    /// </summary>
    internal class VMxOASessionCommandHandler : IMWOACommand
    {
        /// <summary>
        /// Created in the constructor from the service provider and client manager; every handler
        /// and public shortcut delegates its session operation to this object.
        /// </summary>
        private readonly VMxOASessionCommands _oaSessionCommands;
        /// <summary>
        /// Channel for answers to the client; if it is null, the handlers return false before
        /// touching the session, so the client gets no response at all.
        /// </summary>
        private readonly IResponse _sendResponse;
        /// <summary>
        /// Supplies the LicenseService used to grant the OA licence on start and free it on end;
        /// the register joblist path does not use it.
        /// </summary>
        private readonly IMWServiceProvider _serviceProvider;

        /// <summary>
        /// This is the constructor.
        /// </summary>
        /// <param name="sendResponse">
        /// Interface to ISimOA to send response after a command has been executed.
        /// </param>
        /// <param name="serviceProvider">
        /// Provides access to the subcomponents of the VMxMiddleware
        /// </param>
        /// <param name="oaClientManager">
        /// This manager is needed to have a proper handling of the session and its client relationship
        /// </param>
        public VMxOASessionCommandHandler(IResponse sendResponse, IMWServiceProvider serviceProvider, IMWOAClientManager oaClientManager)
        {
            // No argument is checked here; a null response channel or service provider is only
            // detected later, per command, by the handlers.
            _sendResponse = sendResponse;
            _serviceProvider = serviceProvider;
            _oaSessionCommands = new VMxOASessionCommands(serviceProvider, oaClientManager);
        }

        /// <summary>
        /// This function handles queued commands.
        /// </summary>
        /// <param name="receivedCommand">The current command.</param>
        /// <returns>True if command was valid</returns>
        public bool HandleCommand(command receivedCommand)
        {
            // A null command cannot be answered, since every response needs the command it replies
            // to, so it is only traced.
            if (receivedCommand == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Empty Command!");
                return false;
            }

            bool result = false;
            // Names are matched exactly and case-sensitively; an unknown name is traced and yields
            // false with no response sent, as result keeps its initial false.
            switch (receivedCommand.name)
            {
                case "VC_OA_STARTSESSION":
                    result = HandleStartSessionCommand(receivedCommand);
                    break;
                case "VC_OA_ENDSESSION":
                    result = HandleEndSessionCommand(receivedCommand);
                    break;
                case "VC_OA_REGISTERJOBLIST":
                    result = HandleRegisterJoblistCommand(receivedCommand);
                    break;
                default:
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid command: " + receivedCommand.name);
                    break;
            }

            return result;
        }

        /// <summary>
        /// This function gets called if command has the STARTSESSION name.
        /// </summary>
        public IVCResult<uint> StartSessionCommand()
        {
            if (_oaSessionCommands == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access command!");
                return new VCResult<uint>();
            }

            // Unlike the start-session handler, this checks no version, takes no licence and sends
            // no response; only the session id result is returned and the details string in Item2
            // is dropped.
            return _oaSessionCommands.ExecuteStartSessionCommand().Item1;
        }

        public bool EndSessionCommand(uint sessionId)
        {
            if (_oaSessionCommands == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access command!");
                return false;
            }

            // Ends the session without freeing the OA licence that HandleEndSessionCommand gives
            // back, and drops the details string.
            return _oaSessionCommands.ExecuteEndSessionCommand(sessionId).Item1;
        }

        /// <summary>
        /// Steps run in a fixed order: dependency checks, version parsing, version compatibility,
        /// licence grant, session start, response. Failures in the dependency checks return false
        /// without any response; every later failure sends a negative response first.
        /// </summary>
        private bool HandleStartSessionCommand(command startSessionCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (_oaSessionCommands == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access command!");
                return false;
            }

            if (_serviceProvider == null || _serviceProvider.LicenseService == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access LicenseService!");
                return false;
            }

            // read version parameter
            IVCResult<VMxOAVersion> versionResult = ReadVersionFromParameter(startSessionCommand);
            // A missing or non-string parameter at index 0 fails here; a string that yields a
            // version object which is not usable is caught by the Valid check below instead.
            if (!versionResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No valid parameter available!");
                _sendResponse.SendResponse(startSessionCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // check read version
            VMxOAVersion version = versionResult.Value;

            if (!version.Valid)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "version parameter invalid!");
                _sendResponse.SendResponse(startSessionCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // The middleware's own OA interface version, built from its definitions, is the
            // reference the client version is compared against.
            VMxOAVersion supportedVersion = new VMxOAVersion(VMxOADefinitions.OAInterfaceMajorVersion, VMxOADefinitions.OAInterfaceMinorVersion);
            // Stays null unless the client and middleware versions differ in a compatible way, in
            // which case it carries a warning for the positive response.
            parameter versionResultParameter = null;

            // A client version of another major number is rejected here (!= compares the major
            // numbers only), before a licence is requested.
            if (version != supportedVersion)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "OA interface versions are incompatible!");
                _sendResponse.SendResponse(startSessionCommand, "VC_CMD_RETDETAILS_INCOMPATIBLE_VERSION", false);
                return false;
            }

            // Only reached for versions the != test accepts; < and > then decide which side is
            // older, and when neither holds no warning is added.
            if (version < supportedVersion)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "OA interface versionof the client is older but compatible!");

                versionResultParameter = new parameter
                {
                    name = "VC_CMD_PARAM_RETURN_VERSION",
                    type = "string",
                    Value = "VC_CMD_PARAM_RETURN_WARNING_CLIENTVERSION_OLDER"
                };

            }
            else if (version > supportedVersion)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "OA interface version of the middleware is older but compatible!");
                versionResultParameter = new parameter
                {
                    name = "VC_CMD_PARAM_RETURN_VERSION",
                    type = "string",
                    Value = "VC_CMD_PARAM_RETURN_WARNING_MIDDLEWAREVERSION_OLDER"
                };
            }

            // get optional licence
            if (!_serviceProvider.LicenseService.GrantOptionalLicense(VMxOptionalLicenseTypeEnum.OA))
            {
                // The licence is requested only after both version checks pass, so a rejected
                // client never holds one; if it cannot be granted, no session is started.
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No optional license available, connect rejected!");

                // send negative response
                _sendResponse.SendResponse(startSessionCommand, "VC_CMD_RETDETAILS_NO_LICENSE", false);
                return false;
            }

            // actual start session
            Tuple<IVCResult<uint>, string> startSessionResult = _oaSessionCommands.ExecuteStartSessionCommand();
            // Item1 carries the new session id on success; Item2 is the details string sent as the
            // negative response text on failure.
            if (!startSessionResult.Item1.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Session could not be started!");
                // The optional licence granted above goes back, as no session holds it.
                _serviceProvider.LicenseService.FreeOptionalLicense(VMxOptionalLicenseTypeEnum.OA);
                _sendResponse.SendResponse(startSessionCommand, startSessionResult.Item2, false);
                return false;
            }

            // send positive response
            List<parameter> parameters = CreateParameterListForResponse(startSessionResult.Item1.Value);
            // The version warning is added only when there is one (a version other than 1.0).
            if (versionResultParameter != null)
            {
                parameters.Add(versionResultParameter);
            }
            // The session id always comes first in the returned values, followed by the optional
            // version warning. If sending fails, false is returned although the session has been
            // started and the licence is still held.
            if (!_sendResponse.SendResponseWithReturnValues(startSessionCommand, parameters, true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send response failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverses the start path: the session is ended first, and the OA licence is freed only
        /// after that succeeded, so a failed end leaves the licence taken.
        /// </summary>
        private bool HandleEndSessionCommand(command endSessionCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (_oaSessionCommands == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access command!");
                return false;
            }

            if (_serviceProvider == null || _serviceProvider.LicenseService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access LicenseService!");
                return false;
            }

            // Read parameter "sessionId" from parameter list
            IVCResult<uint> readSessionIdResult = ReadSessionIdFromParameter(endSessionCommand);
            // The session id must be an unsigned 32-bit value at index 0 named
            // VC_OA_CMD_PARAM_SESSIONID; anything else is answered as an invalid parameter.
            if (!readSessionIdResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No valid parameter available!");
                _sendResponse.SendResponse(endSessionCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            Tuple<bool, string> endSessionResult = _oaSessionCommands.ExecuteEndSessionCommand(readSessionIdResult.Value);
            if (!endSessionResult.Item1)
            {
                // send negative response
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Session could not be finished!");
                _sendResponse.SendResponse(endSessionCommand, endSessionResult.Item2, false);
                return false;
            }

            // A failure to free the licence is only traced; the session is already ended, so the
            // client still gets a positive response.
            if (!_serviceProvider.LicenseService.FreeOptionalLicense(VMxOptionalLicenseTypeEnum.OA))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "FreeOptionalLicense error!");
            }

            // send positive response
            if (!_sendResponse.SendResponse(endSessionCommand, true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SendResponse failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs no licence service, so only the response channel and session commands are checked.
        /// The session id comes from index 0 and the joblist name from index 1; both must read
        /// successfully before the operation runs.
        /// </summary>
        private bool HandleRegisterJoblistCommand(command registerJoblistCommand)
        {
            if (_sendResponse == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't send any response!");
                return false;
            }

            if (_oaSessionCommands == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access command!");
                return false;
            }

            // Read parameter "sessionId" from parameter list
            IVCResult<uint> readSessionIdResult = ReadSessionIdFromParameter(registerJoblistCommand);
            if (!readSessionIdResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No valid parameter available!");
                _sendResponse.SendResponse(registerJoblistCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }

            // Read parameter "joblistName" from parameter list
            IVCResult<string> readJobListNameResult = ReadJobListNameFromParameter(registerJoblistCommand);
            if (!readJobListNameResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No valid parameter available!");
                _sendResponse.SendResponse(registerJoblistCommand, "VC_CMD_RETDETAILS_PARAMETER_INVALID", false);
                return false;
            }


            // Item1 tells whether the joblist was registered; Item2 holds the details string sent
            // back on failure.
            Tuple<bool, string> registerJobListCommandResult = _oaSessionCommands.ExecuteRegisterJoblistCommand(readSessionIdResult.Value, readJobListNameResult.Value);
            if (!registerJobListCommandResult.Item1)
            {
                // send negative response
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Session could not be finished!");
                _sendResponse.SendResponse(registerJoblistCommand, registerJobListCommandResult.Item2, false);
                return false;
            }

            // send positive response
            if (!_sendResponse.SendResponse(registerJoblistCommand, true))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Send response failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// This function should be called if command has the VC_OA_REGISTERJOBLIST name.
        /// </summary>
        /// <param name="nSessionId">Id of the session which shoud be updated</param>
        /// <param name="joblistName">Namme of the joblist which shoud be set</param>
        public bool RegisterJoblistCommand(uint nSessionId, string joblistName)
        {
            if (_oaSessionCommands == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access command!");
                return false;
            }

            // Direct call with no parameter parsing and no response; the details string is
            // dropped.
            return _oaSessionCommands.ExecuteRegisterJoblistCommand(nSessionId, joblistName).Item1;
        }

        /// <summary>
        /// The joblist name must sit at index 1 under VC_OA_CMD_PARAM_JOBLIST_NAME and read as a
        /// string. On any failure the empty result created first is returned, which callers treat
        /// as not succeeded. On success the helper's own result is passed through unchanged.
        /// </summary>
        private IVCResult<string> ReadJobListNameFromParameter(command sessionCommand)
        {
            VCResult<string> result = new VCResult<string>();

            int index = 1;
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(sessionCommand, index, "VC_OA_CMD_PARAM_JOBLIST_NAME"))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No parameter available!");
                return result;
            }

            VMxOAParamHelper paramHelper = new VMxOAParamHelper(sessionCommand.parameter[index]);
            IVCResult<string> paramResult = paramHelper.GetString();

            if (!paramResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Parameter invalid!");
                return result;
            }

            return paramResult;
        }

        /// <summary>
        /// Same pattern as the joblist name reader, but at index 0 and converted with GetUInt32; a
        /// failed lookup or conversion returns the empty result.
        /// </summary>
        private IVCResult<uint> ReadSessionIdFromParameter(command sessionCommand)
        {
            VCResult<uint> result = new VCResult<uint>();

            int index = 0;
            if (!VMxOAStaticCommandTools.CheckForCommandParameter(sessionCommand, index, "VC_OA_CMD_PARAM_SESSIONID"))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No parameter available!");
                return result;
            }

            VMxOAParamHelper paramHelper = new VMxOAParamHelper(sessionCommand.parameter[index]);
            IVCResult<uint> uintParamResult = paramHelper.GetUInt32();

            if (!uintParamResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Parameter invalid!");
                return result;
            }

            return uintParamResult;
        }

        /// <summary>
        /// Reads the version string at index 0 and wraps it in a VMxOAVersion. Success here only
        /// means a string was present; whether it forms a usable version is left to the caller.
        /// </summary>
        private IVCResult<VMxOAVersion> ReadVersionFromParameter(command sessionCommand)
        {
            VCResult<VMxOAVersion> result = new VCResult<VMxOAVersion>();

            if (!VMxOAStaticCommandTools.CheckForCommandParameter(sessionCommand, 0, "VC_OA_CMD_PARAM_VERSION"))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No parameter available!");
                return result;
            }

            VMxOAParamHelper paramHelper = new VMxOAParamHelper(sessionCommand.parameter[0]);
            IVCResult<string> paramResult = paramHelper.GetString();

            if (!paramResult.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Parameter invalid!");
                return result;
            }

            VMxOAVersion version = new VMxOAVersion(paramResult.Value);

            // Marked succeeded regardless of version.Valid, which is why HandleStartSessionCommand
            // checks Valid separately.
            return new VCResult<VMxOAVersion>(version, true);
        }

        /// <summary>
        /// Returns a mutable list so the start handler can append the version warning. The id is
        /// sent as decimal text typed uint32, so session 42 becomes the value 42 as a string.
        /// </summary>
        private List<parameter> CreateParameterListForResponse(uint sessionId)
        {
            var sessionIdParameter = new parameter
            {
                name = "VC_CMD_PARAM_RETURN_SESSIONID",
                type = "uint32",
                Value = sessionId.ToString()
            };

            return new List<parameter> { sessionIdParameter };
        }
    }
}
