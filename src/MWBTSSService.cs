/*
 * Keeps a running flag that gates three operations, each of which sends a named perform command to
 * all components through an MWPerformCommandTool built on the service provider's ComponentService.
 * StartService and StopService only flip that flag, so the service must be started before
 * registering, unregistering or uploading. While it is stopped, those calls trace an error and
 * return false. Events delivered to OnVCEvent are ignored.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The BTSS Service.
    /// </summary>
    public class MWBTSSService : IMWBTSSService, IVMxEventListener
    {
        #region Fields

        /// <summary>
        /// Set only by StartService and cleared only by StopService. Every command method reads it
        /// as its precondition.
        /// </summary>
        private bool _isServiceRunning;
        private readonly IMWServiceProvider _serviceProvider;

        #endregion

        /// <summary>
        /// The constructor is mainly used if the dependency injection is not performed via MEF.
        /// </summary>
        public MWBTSSService(IMWServiceProvider serviceProvider)
        {
            // Stored as given, without a null check.
            _serviceProvider = serviceProvider;
        }

        /// <see cref="IMWBTSSService.IsServiceRunning()"/>
        public bool IsServiceRunning()
        {
            return _isServiceRunning;
        }

        /// <see cref="IVMxEventListener.OnVCEvent"/>
        /// <param name="sender">sender object</param>
        /// <param name="args">VMxEventArgs</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            // Currently handling no events
        }

        /// <see cref="IVMxService.StartService"/>
        /// <returns></returns>
        public bool StartService()
        {
            // A second start is rejected rather than ignored. The first call returns true; a
            // repeated call returns false with an error trace and leaves the flag unchanged.
            if (IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is already running!");
                return false;
            }

            _isServiceRunning = true;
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

            _isServiceRunning = false;
            return true;
        }

        /// <see cref="IMWBTSSService.RegisterForToolDataChanged"></see>
        public bool RegisterForToolDataChanged()
        {
            if (!IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is stopped!");
                return false;
            }

            var perf = new MWPerformCommandTool(_serviceProvider.ComponentService);
            // The second argument is passed unchanged as the command's parameter. A false result
            // from the tool becomes an error trace and a false return, so the caller can retry
            // later.
            if (!perf.SendPerformCommandToAllComponents("RegisterForToolDataChange", "46"))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't register for tool data change!");
                return false;
            }

            return true;
        }

        /// <see cref="IMWBTSSService.UnregisterForToolDataChanged"></see>
        public bool UnregisterForToolDataChanged()
        {
            if (!IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is stopped!");
                return false;
            }

            var perf = new MWPerformCommandTool(_serviceProvider.ComponentService);
            // Unlike the register command, this one is sent without a parameter.
            if (!perf.SendPerformCommandToAllComponents("UnregisterFromToolDataChange"))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't unregister from tool data change!");
                return false;
            }

            return true;
        }

        /// <see cref="IMWBTSSService.UploadTO_INI()"/>
        public bool UploadTO_INI(string destination)
        {
            if (!IsServiceRunning())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Service is stopped!");
                return false;
            }

            // This is the only method here that tests the provider and its ComponentService before
            // building the command tool. If either is missing, it returns false with an error
            // trace.
            if (_serviceProvider?.ComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Cannot access service!");
                return false;
            }

            var perf = new MWPerformCommandTool(_serviceProvider.ComponentService);
            // The destination is forwarded unchecked as the command parameter.
            // MWToolDataServiceImpl passes the path of its temporary file here.
            if (!perf.SendPerformCommandToAllComponents("UploadToolData", destination))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't upload tooldata!");
                return false;
            }

            return true;
        }
    }
}
