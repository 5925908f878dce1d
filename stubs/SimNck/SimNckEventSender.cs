// Stand-in for the NC kernel's event channel to the middleware: calls the callback that the
// middleware registers (int sendEvent(uint controllerId, uint eventType, uint lParam, uint wParam)).
using System;
using System.Runtime.InteropServices;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// Sends events through the function pointer of an IMWComponentEventSender.
    /// </summary>
    internal sealed class SimNckEventSender
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SendEventDelegate(uint controllerId, uint eventType, uint lParam, uint wParam);

        private readonly Delegate _callback;

        private SimNckEventSender(Delegate callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Binds the callback that the sender provides; null when it provides none.
        /// </summary>
        public static SimNckEventSender Bind(IMWComponentEventSender componentEventSender)
        {
            IntPtr address = componentEventSender?.GetSendEventCallbackAdress() ?? IntPtr.Zero;
            if (address == IntPtr.Zero)
            {
                SLBTracer.Trace(BTraceLevel.Err, "simNCK: no event callback!");
                return null;
            }

            // Mono hands back the delegate behind a pointer that came from a managed delegate
            // (of the middleware's own, private type), so the non-generic form is used and the
            // call goes through DynamicInvoke when the type is not ours.
            try
            {
                return new SimNckEventSender(Marshal.GetDelegateForFunctionPointer(address, typeof(SendEventDelegate)));
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is MarshalDirectiveException)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't bind event callback: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends one event; true when the middleware took it (the callback returned 0).
        /// </summary>
        public bool Send(uint controllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam)
        {
            try
            {
                var typed = _callback as SendEventDelegate;
                object result = typed != null
                    ? typed(controllerId, (uint)eventType, lParam, wParam)
                    : _callback.DynamicInvoke(controllerId, (uint)eventType, lParam, wParam);
                if (!(result is int) || (int)result != 0)
                {
                    SLBTracer.Text(BTraceLevel.Err, "simNCK: event {0} was refused!", eventType);
                    return false;
                }
                return true;
            }
            catch (Exception e) when (e is System.Reflection.TargetInvocationException || e is ArgumentException || e is MemberAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: event {0} can't be sent: {1}", eventType, e.Message);
                return false;
            }
        }
    }
}
