/*
 * Wraps one loaded component module and drives its API calls: setup, callback registration, boot,
 * execute, shutdown, teardown, start, stop, command, load and save. The constructor asks
 * VMxComponentAccessFactory to load the module at the info's path; if that fails the reference
 * stays null and every call traces an error and returns false. Each call forwards to
 * ComponentAccess, and on a false result it traces, sends an ErrorOccurredComponentApi event
 * carrying the component id and the function, and for most calls also sets Status to ErrorOccurred
 * and sends a general ErrorOccurred event. Boot and shutdown move the shared MWComponentInfo
 * through its status values, while the counter and timekeeper are fed by boot, execute and
 * shutdown.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.ComponentModel.Composition;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxComponent : IMWComponent, IMWComponentLibrary
    {
        #region Fields

        /// <summary>
        /// Shared with the counter and timekeeper, which are built around this same instance, so
        /// their reported samples refer to this component.
        /// </summary>
        private MWComponentInfo _componentInfo;
        private VMxNotifyableCounter _executeCounter;
        private VMxNotifyableTimekeeper _timekeeper;
        /// <summary>
        /// Null when loading failed; being readonly, a failed load cannot be retried on this
        /// instance.
        /// </summary>
        private readonly VMxComponentReference _componentAccessReference;
        private IMWEventService _eventService;

        #endregion

        #region Constructor & Initialization

        public VMxComponent(IMWEventService eventService, MWComponentInfo componentInfo, IMWSampleDataChanged sampleDataChangeHandler)
        {
            // Initialize runs before loading, so the info, counter and timekeeper exist even when
            // the module cannot be loaded.
            Initialize(eventService, componentInfo, sampleDataChangeHandler);
            VCResult<VMxComponentReference> componentReference = VMxComponentAccessFactory.LoadComponent(componentInfo.Path);
            if (componentReference.Succeeded)
            {
                _componentAccessReference = componentReference.Value;
            }
        }

        private void Initialize(IMWEventService eventService, MWComponentInfo componentInfo, IMWSampleDataChanged sampleDataChangeHandler)
        {
            _eventService = eventService;
            _componentInfo = componentInfo;
            _executeCounter = new VMxNotifyableCounter(_componentInfo, sampleDataChangeHandler);
            _timekeeper = new VMxNotifyableTimekeeper(_componentInfo, sampleDataChangeHandler);
        }

        #endregion

        #region Public Properties

        public IMWComponentInfo Info => _componentInfo;

        public VMxNotifyableCounter ExecuteCount => _executeCounter;

        public VMxNotifyableTimekeeper Timekeeper => _timekeeper;

        public bool IsComponentLoaded => (_componentAccessReference != null);

        public IMWComponentAdministration Administration
        {
            get
            {
                // Returns null instead of throwing, so callers must check the result before using
                // it.
                if (_componentAccessReference == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access component!");
                    return null;
                }
                return _componentAccessReference.ComponentAccess;
            }
        }

        #endregion

        #region Public Methods

        public bool StartComponent()
        {
            bool bResult = false;
            // A missing reference and a missing ComponentAccess are both treated as a failed call
            // and take the same error path as a false return.
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctStart();
            }
            if (!bResult)
            {
                // Start failures send only the API event; Status is not changed to ErrorOccurred.
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to start component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Start);
            }
            return bResult;
        }

        public bool StopComponent()
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctStop();
            }
            if (!bResult)
            {
                // Like start, a stop failure leaves Status as it was.
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to stop component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Stop);
            }
            return bResult;
        }

        public bool BootComponent()
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                // Booting is reported before the call so observers see the transition; only the
                // module's own boot call is timed.
                _componentInfo.Status = VMxComponentStatusEnum.Booting;
                _timekeeper.StartBootTiming();
                bResult = _componentAccessReference.ComponentAccess.FctBoot();
                _timekeeper.StopBootTiming();
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to boot component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Boot);
                // On failure Status goes from Booting to ErrorOccurred; when access is missing it
                // goes straight to ErrorOccurred without passing through Booting.
                MarkExecutionError();
            }
            else
            {
                _componentInfo.Status = VMxComponentStatusEnum.Booted;
            }
            return bResult;
        }

        public bool ShutdownComponent()
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                _componentInfo.Status = VMxComponentStatusEnum.Shutdown;
                // The execute count is reset at shutdown, so each boot-to-shutdown run starts
                // counting from zero.
                _executeCounter.Reset();
                _timekeeper.StartShutdownTiming();
                bResult = _componentAccessReference.ComponentAccess.FctShutdown();
                _timekeeper.StopShutdownTiming();

                // The timing row is appended whether or not the module's shutdown succeeded, and
                // the file write's own result does not affect the returned value.
                WriteTimeResultsToFile(VMxPathHelper.GetTimeMeasurementsFilePath());
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to shutdown component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Shutdown);
                MarkExecutionError();
            }
            else
            {
                // Shut is reported only on success; a failed shutdown leaves ErrorOccurred in
                // place.
                _componentInfo.Status = VMxComponentStatusEnum.Shut;
            }
            return bResult;
        }

        public bool ExecuteComponent()
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                // Timekeeper is the same object as the field, so execute timings join the boot and
                // shutdown timings in one record.
                Timekeeper.StartExecuteTiming();
                bResult = _componentAccessReference.ComponentAccess.FctExecute();
                Timekeeper.StopExecuteTiming();
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to execute component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Execute);
                MarkExecutionError();
            }
            // The count is incremented after every execute call, including failed calls and calls
            // made without access.
            if (ExecuteCount != null)
            {
                ExecuteCount.Increment();
            }
            return bResult;
        }

        public bool SetupComponent(uint controllerId)
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                // The controller id is passed through to the module unchanged.
                bResult = _componentAccessReference.ComponentAccess.FctSetup(controllerId);
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to setup component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Setup);
                MarkExecutionError();
            }
            return bResult;
        }

        public bool TeardownComponent()
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctTeardown();
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to teardown component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Teardown);
                MarkExecutionError();
            }
            return bResult;
        }

        public bool RegisterCallback(IMWComponentEventSender componentEventSender)
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctRegisterCallback(componentEventSender);
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to register callback at component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.RegisterCallback);
                MarkExecutionError();
            }
            return bResult;
        }

        public bool PerformCommand(string xmlCommand)
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctPerformCommand(xmlCommand);
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to perform command at component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.PerformCommand);
                MarkExecutionError();
            }
            return bResult;
        }

        public bool LoadCommand(string compoundFilePath)
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctLoadCommand(compoundFilePath);
            }
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to perform load command at component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Load);
                MarkExecutionError();
            }
            return bResult;
        }

        public bool SaveCommand(string compoundFilePath)
        {
            bool bResult = false;
            if (_componentAccessReference == null || _componentAccessReference.ComponentAccess == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access ComponentAccess!");
                bResult = false;
            }
            else
            {
                bResult = _componentAccessReference.ComponentAccess.FctSaveCommand(compoundFilePath);
            }
            // Unlike load, a failed save sends only the API event and does not set ErrorOccurred.
            if (!bResult)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err, "Failed to perform save command at component {0}", _componentInfo);
                SendErrorOccurredComponentApiEvent(_componentInfo.Id, VMxComponentApiFunction.Save);
            }
            return bResult;
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Appends one CSV row per shutdown to the measurement file, writing the header first only
        /// when the file does not exist yet. For example, the first shutdown into a new file writes
        /// the header plus one row, and later shutdowns add one row each. If the header cannot be
        /// written the method returns false without attempting the row.
        /// </summary>
        private bool WriteTimeResultsToFile(string fileStr)
        {
            SUFileHelper fileHelper = new SUFileHelper(fileStr, false);
            if (!fileHelper.Exists())
            {
                string csvHeader = VMxResourceDictionary.TimeMeasurementCSVHeaderLine;
                // Header and rows both end in CRLF so each record sits on its own line.
                csvHeader += "\r\n";
                if (!fileHelper.AppendTextToEnd(csvHeader))
                {
                    return false;
                }
            }
            string csvLine;
            // Scheduled components get the full timing string, others the shorter one, so rows in
            // the same file can differ in column count.
            if (_componentInfo.IsScheduled)
            {
                csvLine = _componentInfo.Name + "," + _timekeeper.GetTimeValuesString() + "\r\n";
            }
            else
            {
                csvLine = _componentInfo.Name + "," + _timekeeper.GetShortTimeValuesString() + "\r\n";
            }
            return fileHelper.AppendTextToEnd(csvLine);
        }

        private void MarkExecutionError()
        {
            if (_componentInfo == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access component info");
                return;
            }
            // Going through the setter reports ErrorOccurred to the change handler before the
            // event is sent.
            _componentInfo.Status = VMxComponentStatusEnum.ErrorOccurred;
            SendErrorOccurredEvent();
        }

        private void SendErrorOccurredEvent()
        {
            if (_eventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access event service");
                return;
            }
            _eventService.SendEvent(VMxEventTypeEnum.ErrorOccurred);
        }

        private void SendErrorOccurredComponentApiEvent(uint componentId, VMxComponentApiFunction componentApiFunction)
        {
            if (_eventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err, "Can't access event service");
                return;
            }
            // The API function enum travels as a uint event argument next to the component id.
            _eventService.SendEvent(VMxEventTypeEnum.ErrorOccurredComponentApi, componentId, (uint)componentApiFunction);
        }

        #endregion
    }
}
