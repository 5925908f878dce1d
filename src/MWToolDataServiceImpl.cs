/*
 * Once started, listens for machine-parameter events and drives the BTSS service through a cycle.
 * A change acknowledgement registers for tool data changes, an under-change acknowledgement
 * unregisters, and new values trigger an upload of the tool data into a temporary file followed by
 * TO_INIUpdatedEvent. StartService and StopService add and remove OnVCEvent on the event service
 * and then set or clear the running flag. Register, unregister and upload all run under one static
 * lock, and a registration flag keeps either call from being sent twice in a row.
 * CreateDirectoryAndCopyTO_INIToDestination copies the temporary file to a path chosen by the
 * caller.
 */
using System;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.SAF.Utilities.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The Tool Data Service.
    /// </summary>
    internal class MWToolDataServiceImpl : IMWToolDataService
    {
        #region Fields
        /// <summary>
        /// Changes only after the event service call in StartService or StopService has been made.
        /// </summary>
        private bool _isServicerunning;
        /// <summary>
        /// Set only after a successful register call and cleared only after a successful unregister
        /// call. A failed call leaves the previous state in place, so the next matching event tries
        /// again.
        /// </summary>
        private bool _isToolDataChangedRegistered;

        private readonly IMWServiceProvider _serviceProvider;
        private readonly IMWBTSSService _btssService;

        private readonly ISUFile _file;
        /// <summary>
        /// Wraps the temporary file path, which is both the upload destination and the source for
        /// the later copy.
        /// </summary>
        private readonly ISUFileHelper _tempToIniFileHelper;
        private readonly ISUPath _path;
        private readonly ISUDirectory _directory;

        /// <summary>
        /// Because this lock is static, register, unregister and upload calls from different
        /// instances in the process also exclude one another.
        /// </summary>
        private static readonly object _btssAccessLock = new object();

        #endregion

        #region Events

        /// <see cref="IMWToolDataService.TO_INIUpdatedEvent"></see>
        public event EventHandler TO_INIUpdatedEvent;

        #endregion

        /// <summary>
        /// The constructor provides all other constructors in order to support the dependency injection without MEF.
        /// </summary>
        public MWToolDataServiceImpl(IMWServiceProvider serviceProvider, IMWBTSSService btssService, ISUFileHelper tempToIniFileHelper, ISUFile file, ISUPath path, ISUDirectory directory)
        {
            _serviceProvider = serviceProvider;
            _btssService = btssService;
            _file = file;
            _tempToIniFileHelper = tempToIniFileHelper;
            _path = path;
            _directory = directory;
        }

        /// <see cref="IMWToolDataService.IsServiceRunning()"/>
        public bool IsServiceRunning()
        {
            return _isServicerunning;
        }

        /// <see cref="IVMxEventListener.OnVCEvent"/>
        /// <param name="sender">sender object</param>
        /// <param name="args">VMxEventArgs</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // Null args or a null Event are traced and ignored, so an empty notification changes
            // no state.
            if (args?.Event == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access Event data!");
                return;
            }

            // For example, MachineParChangedAkn registers, and MachineParChangedNewValues uploads
            // only if the machine is running. Every other event type falls through to default and
            // is ignored.
            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.MachineParChangedAkn:
                    RegisterForToolDataChanged();
                    break;
                case VMxEventTypeEnum.MachineParUnderChangedAkn:
                    UnregisterForToolDataChanged();
                    break;
                case VMxEventTypeEnum.MachineParChangedNewValues:
                    OnToolDataChanged();
                    break;
                default:
                    break;
            }
        }

        /// <see cref="IVMxService.StartService"/>
        /// <returns></returns>
        public bool StartService()
        {
            if (IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is already running!");
                return false;
            }

            if (_serviceProvider?.EventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                return false;
            }

            // The handler is registered before the flag is set. If the event service is missing,
            // the flag stays false and StartService can be called again.
            _serviceProvider.EventService.RegisterForEvents(OnVCEvent);

            _isServicerunning = true;
            return true;
        }

        /// <see cref="IVMxService.StopService"/>
        /// <returns></returns>
        public bool StopService()
        {
            if (!IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is already stopped!");
                return false;
            }

            if (_serviceProvider?.EventService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                return false;
            }

            // If the event service is missing at stop time, the method returns false and the
            // service stays marked as running.
            _serviceProvider.EventService.UnregisterForEvents(OnVCEvent);

            _isServicerunning = false;
            return true;
        }

        /// <summary>
        ///     Call into the Btss service to register for Tool Data Change.
        /// </summary>
        private void RegisterForToolDataChanged()
        {
            lock (_btssAccessLock)
            {
                // A duplicate acknowledgement is skipped with a warning, and nothing is sent to
                // the BTSS service.
                if (_isToolDataChangedRegistered)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Already registered for tool data changed, not registering twice!");
                    return;
                }

                if (_btssService == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                    return;
                }

                // MWBTSSService returns false while it is itself stopped, so this step only
                // succeeds after that service has been started. Otherwise the flag stays false.
                if (!_btssService.RegisterForToolDataChanged())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot register from tool data change!");
                    return;
                }

                _isToolDataChangedRegistered = true;
            }
        }

        /// <summary>
        ///     Call into the Btss service to unregister for Tool Data Change.
        /// </summary>
        private void UnregisterForToolDataChanged()
        {
            lock (_btssAccessLock)
            {
                // Unregistering while not registered is traced only at info level and sends
                // nothing.
                if (!_isToolDataChangedRegistered)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Inf(),
                        "Not registered for tool data changed, not going to unregister again!");
                    return;
                }

                if (_btssService == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                    return;
                }

                if (!_btssService.UnregisterForToolDataChanged())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot unregister from tool data change!");
                    return;
                }

                _isToolDataChangedRegistered = false;
            }
        }

        /// <summary>
        ///     Upload the tool data and place it inside a temp folder.
        /// </summary>
        private void OnToolDataChanged()
        {
            lock (_btssAccessLock)
            {
                if (_btssService == null || _serviceProvider?.SessionStateController == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                    return;
                }

                // An upload happens only while the machine state is Running. In any other state
                // this change is dropped with a warning and no event is raised; the next
                // new-values event tries again.
                if (_serviceProvider.SessionStateController.MachineState != MWMachineStateEnum.Running)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Wrn(), "Cannot upload new toolData, machine is not in running!");
                    return;
                }

                if (_tempToIniFileHelper == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access to_ini file!");
                    return;
                }

                // The file is created by Path.GetTempFileName in the facade. If it has since been
                // removed, no upload is attempted.
                if (!_tempToIniFileHelper.Exists())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access file!");
                    return;
                }

                // The temporary path is the command parameter. This fails, for example, when the
                // BTSS service is stopped.
                if (!_btssService.UploadTO_INI(_tempToIniFileHelper.Path))
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not retrieve to_ini!");
                    return;
                }

                VMxBTracer.Text(SLBTraceLevelProvider.Inf(), "Uploaded to_ini to temp dir: {0}", _tempToIniFileHelper.Path);
                // The event is raised while the static lock is still held. Register, unregister or
                // upload calls from other threads therefore wait until every handler has returned.
                TO_INIUpdatedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <see cref="IMWToolDataService"/>
        public bool CreateDirectoryAndCopyTO_INIToDestination(string destination)
        {
            if (!IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service isnt running!");
                return false;
            }

            if (_file == null || _directory == null || _path == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access file!");
                return false;
            }

            // Resolves the parent directory of the destination; for example, C:\a\b\to.ini gives
            // C:\a\b. If the helper reports failure, nothing is created or copied.
            var dirName = _path.GetDirectoryName(destination);
            if (!dirName.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not get parent directory of {0}", destination);
                return false;
            }

            if (!_directory.CreateDirectory(dirName.Value))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Could not create directory {0}", destination);
                return false;
            }

            // The third argument is passed as true, so an existing file at the destination is
            // replaced. If no upload has happened yet, whatever the temporary file currently holds
            // is copied.
            return _file.Copy(_tempToIniFileHelper.Path, destination, true);
        }

    }
}
