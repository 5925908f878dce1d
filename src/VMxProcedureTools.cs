/*
 * Groups middleware operations used by procedures. These cover looking up components by name,
 * booting and shutting down three components addressed by fixed names, pausing, continuing and
 * resetting the scheduler, and releasing or re-locking the OA communication blocking state. Each
 * of the three services is injected and may be null, and each method checks only the service it
 * uses. A partly built instance, such as the one MWPerformCommandTool creates for lookups,
 * therefore still works for those methods. Failures produce an error trace and then false or a
 * default VCResult. The pause and unblock methods report in their Value whether they actually
 * changed state.
 */
using System.Runtime.CompilerServices;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxProcedureTools : IMWProcedureTools
    {
        private readonly IMWComponentService _mwComponentService;
        private readonly IMWSchedulingService _mwSchedulingService;
        private readonly IMWOACommService _oaCommService;

        public VMxProcedureTools(IMWComponentService mwComponentService, IMWSchedulingService mwSchedulingService, IMWOACommService oaCommService)
        {
            _mwComponentService = mwComponentService;
            _mwSchedulingService = mwSchedulingService;
            _oaCommService = oaCommService;
        }

        /// <summary>
        /// The null-conditional access turns a missing component list into a null result instead of
        /// an exception. Callers treat null as "component not available".
        /// </summary>
        public IMWComponent GetVMxComponent(string vmxComponentName)
        {
            if (_mwComponentService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access component service!");
                return null;
            }

            return _mwComponentService.GetComponentList()?.GetComponentByName(vmxComponentName);
        }


        /// <summary>
        /// Components are addressed by fixed names passed to GetVMxComponent. The PLC, NCK and CP
        /// pairs differ only in the name.
        /// </summary>
        public bool PlcControllerShutdownPlc()
        {
            return ShutdownComponent("PLCSimAdv");
        }

        public bool PlcControllerBootPlc()
        {
            return BootComponent("PLCSimAdv");
        }


        public bool NckControllerShutdownNck()
        {
            return ShutdownComponent("simNCK");
        }

        public bool NckControllerBootNck()
        {
            return BootComponent("simNCK");
        }

        public bool CPControllerShutdownCP()
        {
            return ShutdownComponent("CP1543");
        }

        public bool CPControllerBootCP()
        {
            return BootComponent("CP1543");
        }

        /// <summary>
        /// Shared by the three boot wrappers. Returns false if the name does not resolve or if the
        /// component's own BootComponent reports false.
        /// </summary>
        private bool BootComponent(string vmxComponentName)
        {
            var myComponent = GetVMxComponent(vmxComponentName);
            if (myComponent == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access {0} component!", vmxComponentName);
                return false;
            }

            if (!myComponent.BootComponent())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "BootComponent failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirror of BootComponent, which calls ShutdownComponent on the resolved component.
        /// </summary>
        private bool ShutdownComponent(string vmxComponentName)
        {
            var myComponent = GetVMxComponent(vmxComponentName);
            if (myComponent == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access {0} component!", vmxComponentName);
                return false;
            }

            if (!myComponent.ShutdownComponent())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "ShutdownComponent failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success, Value is true only if the scheduler was running and has now been paused. If
        /// it was idle, nothing is called and Value is false.
        /// </summary>
        public IVCResult<bool> PauseSchedulingIfRunning()
        {
            if (_mwSchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling service!");
                return new VCResult<bool>();
            }


            // IsRunning is captured before pausing, so the result describes the state prior to
            // this call rather than after it.
            var result = new VCResult<bool>(_mwSchedulingService.IsRunning, true);
            if (_mwSchedulingService.IsRunning)
            {
                // A failed pause discards the prepared result and returns a default failed one.
                if (!_mwSchedulingService.PauseScheduling())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StopScheduling failed!");
                    return new VCResult<bool>();
                }
            }

            return result;
        }

        /// <summary>
        /// Calls ContinueScheduling on the service without checking whether scheduling was paused.
        /// </summary>
        public bool ContinueScheduling()
        {
            if (_mwSchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling service!");
                return false;
            }

            if (!_mwSchedulingService.ContinueScheduling())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "StartScheduling failed!");
                return false;
            }

            return true;
        }

        public bool ResetSchedulingCounter()
        {
            if (_mwSchedulingService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access scheduling service!");
                return false;
            }

            // The reset returns no status, so the method reports true whenever the service exists.
            _mwSchedulingService.ResetCycleCounter();

            return true;
        }

        /// <summary>
        /// Has three outcomes. A failed result means the service is missing or the signal failed.
        /// Success with false means nothing was signalled because HasEventsAndAllAreValid returned
        /// false. Success with true means the leave-blocking signal was sent.
        /// </summary>
        public IVCResult<bool> UnblockOAIfBlocked()
        {
            if (_oaCommService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no OA Comm Service!");
                return new VCResult<bool>();
            }

            if (!_oaCommService.RegisteredEvents.HasEventsAndAllAreValid())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "no OA events registered!");
                return new VCResult<bool>(false, true);
            }

            if(!_oaCommService.SignalLeaveBlockingState())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SignalLeaveBlockingState failed!");
                return new VCResult<bool>();
            }

            return new VCResult<bool>(true, true);
        }

        public bool RestoreOALeaveBlockingState()
        {
            if (_oaCommService == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no OA Comm Service!");
                return false;
            }

            // Reports false when TryLockLeaveBlockingStateSemaphor cannot take the lock.
            if (!_oaCommService.TryLockLeaveBlockingStateSemaphor())
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "SignalLeaveBlockingState failed!");
                return false;
            }

            return true;
        }
    }
}
