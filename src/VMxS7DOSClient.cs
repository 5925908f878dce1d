/*
 * Asks a native library, through VMxS7DOSAPIWrapper, whether simulation mode is on, and turns the
 * returned integer state into a bool result. The six listed interop exceptions, such as a missing
 * DLL, a missing entry point or a bad image format, are traced and turned into a failed result. A
 * caller can therefore tell "not simulating" apart from "could not ask". Other exception types
 * propagate.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxS7DOSClient 
    {
        /// <summary>
        /// These are the integer states returned by OnlDll_IsSimulationOn. Only SimulationState
        /// counts as on.
        /// </summary>
        private const int OnlineState = 0;
        private const int SimulationState = 1;

        
        public IVCResult<bool> IsSimulationStateOn()
        {
            // Default result returned unchanged by every catch block.
            var vmxResult = new VCResult<bool>();

            var dosState = OnlineState;

            try
            {
                dosState = VMxS7DOSAPIWrapper.OnlDll_IsSimulationOn();
            }
            catch (System.EntryPointNotFoundException entryPointNotFoundException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "EntryPointNotFoundException: {0}",
                    entryPointNotFoundException.ToString());
                return vmxResult;
            }
            catch (System.MissingMethodException missingMethodException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "MissingMethodException: {0}",
                    missingMethodException.ToString());
                return vmxResult;
            }
            catch (System.NotSupportedException notSupportedException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "NotSupportedException: {0}",
                    notSupportedException.ToString());
                return vmxResult;
            }
            catch (System.DllNotFoundException dllNotFoundException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "DllNotFoundException: {0}",
                    dllNotFoundException.ToString());
                return vmxResult;
            }
            catch (System.BadImageFormatException badImageFormatException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "BadImageFormatException: {0}",
                    badImageFormatException.ToString());
                return vmxResult;
            }
            catch (System.MethodAccessException methodAccessException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "MethodAccessException: {0}",
                    methodAccessException.ToString());
                return vmxResult;
            }

            // Any code other than SimulationState yields Value false with success. For example, 1
            // gives true, while 0 or an unexpected 7 gives false.
            return new VCResult<bool>(dosState == SimulationState, true);
        }

    }
}
