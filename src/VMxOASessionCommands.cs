/*
 * Runs session commands for OA clients: start, end and job list registration. Each one pairs a
 * change in the client manager with an event sent through the event service. Start first checks
 * the license and the S7DOS simulation state. It then registers a client and announces it, and it
 * unregisters the client again if the announcement fails. End announces the disconnect and then
 * unregisters the client. Job list registration stores the name and then announces it. A static
 * lock serializes these register-and-notify pairs across all instances. Results go back as tuples
 * holding a value and a detail code.
 */
using System;

using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    internal class VMxOASessionCommands 
    {
        public VMxOASessionCommands(IMWServiceProvider serviceProvider, IMWOAClientManager oaClientManager)
        {
            _serviceProvider = serviceProvider;
            _oaClientManager = oaClientManager;
        }

        /// <summary>
        /// Every failure returns the new VCResult created at the top, not the manager's result,
        /// along with a detail code. Only success returns the registered client's result, whose
        /// Value the caller uses as the session id.
        /// </summary>
        public Tuple<IVCResult<uint>, string> ExecuteStartSessionCommand()
        {
            IVCResult<uint> oaClientRegisterResult = new VCResult<uint>();
            if (_serviceProvider == null || _serviceProvider.LicenseService == null)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't access service!");
                return Tuple.Create(oaClientRegisterResult, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
            }

            if (!_serviceProvider.LicenseService.IsLicensed())
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Wrn(),
                    "No license available, connect rejected!"
                    );
                return Tuple.Create(oaClientRegisterResult, "VC_CMD_RETDETAILS_NO_LICENSE");
            }

            // If the simulation state cannot be read, the helper reports false, so the connection
            // is allowed.
            if(IsS7DOSSimulationStateOn())
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Wrn(),
                    "S7DOS simulation is on, connect rejected!"
                    );
                return Tuple.Create(oaClientRegisterResult, "VC_CMD_S7DOSSIMULATION_ACTIVE");
            }

            IVCResult<uint> registeredClientResult;
            // Registration and its notification happen under one lock. Another session command
            // therefore cannot run between them, and the rollback below cannot race with it.
            lock (_sessionOperationLocker)
            {
                registeredClientResult = RegisterOAClient();
                if (!registeredClientResult.Succeeded)
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Failed to register oa client!");
                    return Tuple.Create(oaClientRegisterResult, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                }
                // A failed notification returns an error, and the client is unregistered again.
                if (!SendEventWithSessionIdParameter(VMxEventTypeEnum.NotifyClientConnect, registeredClientResult.Value))
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Failed to notify register of oa client!");
                    UnregisterOAClient(registeredClientResult.Value);
                    return Tuple.Create(oaClientRegisterResult, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                }
            }
            return Tuple.Create(registeredClientResult, "VC_CMD_RET_SUCCESS");
        }

        /// <summary>
        /// The disconnect is announced before the client is removed. If the announcement fails, the
        /// method returns at once and the client stays registered.
        /// </summary>
        public Tuple<bool, string> ExecuteEndSessionCommand(uint sessionId)
        {
            lock (_sessionOperationLocker)
            {
                if (!SendEventWithSessionIdParameter(VMxEventTypeEnum.NotifyClientDisconnect, sessionId))
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Failed to notify register of oa client!");
                    return Tuple.Create(false, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                }

                if (!UnregisterOAClient(sessionId))
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Failed to unregister oa client!");
                    return Tuple.Create(false, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                }
            }
            return Tuple.Create(true, "VC_CMD_RET_SUCCESS");
        }

        /// <summary>
        /// The job list is stored before the event is sent. If the notification fails, the stored
        /// job list is not reverted.
        /// </summary>
        public Tuple<bool, string> ExecuteRegisterJoblistCommand(uint sessionId, string joblistName)
        {
            lock (_sessionOperationLocker)
            {
                if(!_oaClientManager.SetJobList(sessionId, joblistName))
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Failed to register joblist!");
                    return Tuple.Create(false, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                }

                if (!SendEventWithSessionIdParameter(VMxEventTypeEnum.NotifyJoblistRegistration, sessionId))
                {
                    VMxBTracer.Trace(
                        SLBTraceLevelProvider.Err(),
                        "Failed to notify joblist registration!");
                    return Tuple.Create(false, "VC_CMD_RETDETAILS_INTERNAL_ERROR");
                }
            }
            return Tuple.Create(true, "VC_CMD_RET_SUCCESS"); 
        }

        /// <summary>
        /// A new VMxS7DOSClient is created on every call. A failed read is logged and counts as not
        /// on.
        /// </summary>
        private bool IsS7DOSSimulationStateOn()
        {
            var client = new VMxS7DOSClient();
            var isS7DOSSimulationStateOnValue = client.IsSimulationStateOn();
            if (!isS7DOSSimulationStateOnValue.Succeeded)
            {
                VMxBTracer.Trace(
                    SLBTraceLevelProvider.Err(),
                    "Can't read simulation state!"
                    );
                return false;
            }
            return isS7DOSSimulationStateOnValue.Value;
        }

        /// <summary>
        /// With no client manager, this returns a new VCResult&lt;uint&gt;, which the caller tests
        /// through Succeeded.
        /// </summary>
        private IVCResult<uint> RegisterOAClient() {
            IVCResult<uint> result = new VCResult<uint>();
            if (_oaClientManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access client manager!");
                return result;
            }
            return _oaClientManager.RegisterClient();
        }

        /// <summary>
        /// When the manager reports no clients at all, this returns false without calling
        /// UnregisterClient.
        /// </summary>
        private bool UnregisterOAClient(uint sessionId)
        {
            if (_oaClientManager == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access client manager!");
                return false; 
            }

            if (!_oaClientManager.HasClients())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No clients registered!");
                return false;
            }

            return _oaClientManager.UnregisterClient(sessionId);
        }

        /// <summary>
        /// The session id goes out as the event's first parameter and 0 as its second. A missing
        /// provider or event service gives false, and the callers treat that as a failed
        /// notification.
        /// </summary>
        private bool SendEventWithSessionIdParameter(VMxEventTypeEnum eventType, uint sessionId)
        {
            if (_serviceProvider == null || _serviceProvider.EventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider!");
                return false;
            }

            return _serviceProvider.EventService.SendEvent(eventType, sessionId, 0);
        }

        private readonly IMWServiceProvider _serviceProvider;
        private readonly IMWOAClientManager _oaClientManager;

        /// <summary>
        /// Because this is static, all instances share one lock, even those built with different
        /// client managers.
        /// </summary>
        private static readonly object _sessionOperationLocker = new object();
    }
}
