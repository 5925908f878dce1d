namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using Interfaces.Internal;
    using SAF.Libraries.Infrastructure.BTrace;
    using Interfaces;

    /// <summary>
    /// Class providing access to the backend services.
    /// </summary>
    public class VMxBackendServiceProvider : IMWBackendServiceProvider, IVMxEventListener, IDisposable
    {
        /// <summary>
        /// The btss service.
        /// </summary>
        private readonly MWBTSSService _btssService;

        /// <summary>
        /// The tools data service.
        /// </summary>
        private readonly MWToolDataService _toolDataService;

        /// <summary>
        /// The singleton instance of the work data service.
        /// </summary>
        private readonly VMxWorkDataService _workDataService;

        /// <summary>
        /// Member variable referencing the scheduling service.
        /// </summary>
        private VMxSchedulingService _schedulingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxBackendServiceProvider"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public VMxBackendServiceProvider(IMWServiceProvider serviceProvider)
        {
            // The work data service is created first, before the scheduling settings that read
            // from the same service provider.
            _workDataService = new VMxWorkDataService(serviceProvider);
            IMWSchedulingSettings schedulingSettings = new VMxSchedulingSettings(serviceProvider);
            _schedulingService = new VMxSchedulingService(schedulingSettings, serviceProvider);
            // The BTSS service is built before the tool data service because the tool data service
            // takes it as a dependency.
            _btssService = new MWBTSSService(serviceProvider);
            _toolDataService = new MWToolDataService(serviceProvider, _btssService);
        }

        /// <summary>
        /// Gets the work data service.
        /// </summary>
        /// <value>
        /// The work data service instance.
        /// </value>
        public IMWWorkDataService WorkDataService => _workDataService;

        /// <summary>
        /// Gets the scheduling service.
        /// </summary>
        /// <value>
        /// The scheduling service.
        /// </value>
        public IMWSchedulingService SchedulingService => _schedulingService;

        /// <summary>
        /// Gets the tools data service.
        /// </summary>
        /// <value>
        /// The tools data service.
        /// </value>
        public IMWToolDataService ToolDataService => _toolDataService;

        /// <summary>
        /// Starts the services.
        /// </summary>
        /// <returns>true, if all services have been started successfully.</returns>
        private bool StartServices()
        {
            // The null check covers the scheduling service because Dispose sets it to null; an
            // event after Dispose then fails here instead of throwing.
            if (null == _workDataService ||
                null == _schedulingService ||
                null == _toolDataService ||
                null == _btssService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return false;
            }

            // Services start in order, and the first failure returns at once; services that
            // already started are left running and are not rolled back.
            if (!_workDataService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't start workdata service!");
                return false;
            }

            if (!_schedulingService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't start scheduling service!");
                return false;
            }

            // BTSS is started before tool data, which depends on it.
            if (!_btssService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't start btss service!");
                return false;
            }

            if (!_toolDataService.StartService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't start tool data service!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops the services.
        /// </summary>
        /// <returns>true, if all services have been stopped successfully.</returns>
        private bool StopServices()
        {
            // Stopping fails as a whole only when a reference is missing; otherwise every stop is
            // attempted.
            if (null == _workDataService ||
                null == _schedulingService ||
                null == _toolDataService ||
                null == _btssService)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service(s)!");
                return false;
            }

            // Unlike start, a failure here does not stop the sequence, so every service gets its
            // stop call and the result is false if any one failed.
            var result = true;

            if (!_workDataService.StopService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't stop workdata service!");
                result = false;
            }

            if (!_schedulingService.StopService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't stop scheduling service!");
                result = false;
            }

            // Tool data is stopped before BTSS, the reverse of start order, so the dependent
            // service goes down before the service it relies on.
            if (!_toolDataService.StopService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't stop tool data service!");
                result = false;
            }

            if (!_btssService.StopService())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't stop btss service!");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Dispose internal objects.
        /// </summary>
        public void Dispose()
        {
            // No finalizer is declared, so Dispose(false) is never called from this class.
            Dispose(true);
        }

        /// <summary>
        /// Free resources
        /// </summary>
        /// <param name="disposing"> The value of the parameter disposing is true, if the Dispose method was called directly or indirectly; otherwise false.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the scheduling service is disposed and released; the other services are
            // readonly and stay referenced.
            if (disposing && _schedulingService != null)
            {
                _schedulingService.Dispose();
                // After this, StartServices and StopServices fail their null checks and return
                // false.
                _schedulingService = null;
            }
        }

        /// <summary>
        /// Event handler mechanism provided by interface IVMxEventListener
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (null == args || null == args.Event)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            // All other event types are ignored.
            switch (args.Event.EventType)
            {
                case VMxEventTypeEnum.NcuIsStarted:
                    {
                        // A start failure is only traced; the event source is not told about it.
                        if (!StartServices())
                            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Starting backend dependent services failed!");
                    }
                    break;
                case VMxEventTypeEnum.NcuIsStopped:
                    {
                        if (!StopServices())
                            VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Stopping backend dependent services failed!");
                    }
                    break;
            }
        }
    }
}
