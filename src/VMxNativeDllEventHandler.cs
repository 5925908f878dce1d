using System;
using System.Runtime.InteropServices;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The callback that components get through registerCallback. A component raises an event
    /// by calling it with
    /// <code>int32_t sendEvent(uint32_t controllerId, uint32_t eventType, uint32_t lParam, uint32_t wParam)</code>
    /// (cdecl; eventType is a VMxEventTypeEnum value); it returns 0 when the event service took
    /// the event, and -1 otherwise. The delegate lives as long as this handler, so the function
    /// pointer stays valid while the event service exists.
    /// </summary>
    public class VMxNativeDllEventHandler : IMWComponentEventSender
    {
        /// <summary>
        /// Signature of the callback as the components call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate Int32 SendEventCallbackDelegate(UInt32 controllerId, UInt32 eventType, UInt32 lParam, UInt32 wParam);

        private readonly VMxEventService _eventService;

        /// <summary>
        /// Held in a field so the garbage collector does not free the delegate behind the
        /// function pointer handed to native code.
        /// </summary>
        private readonly SendEventCallbackDelegate _sendEventCallback;

        private readonly IntPtr _sendEventCallbackAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxNativeDllEventHandler"/> class.
        /// </summary>
        /// <param name="eventService">The event service that receives the component events</param>
        public VMxNativeDllEventHandler(VMxEventService eventService)
        {
            _eventService = eventService;
            _sendEventCallback = OnSendEvent;
            _sendEventCallbackAddress = Marshal.GetFunctionPointerForDelegate(_sendEventCallback);
        }

        /// <summary>
        /// Gets the function pointer that components call to send an event.
        /// </summary>
        /// <returns>The callback address</returns>
        public IntPtr GetSendEventCallbackAdress()
        {
            return _sendEventCallbackAddress;
        }

        /// <summary>
        /// Runs on the component's thread. Exceptions must not cross into native code, so they
        /// are traced and reported as -1.
        /// </summary>
        private Int32 OnSendEvent(UInt32 controllerId, UInt32 eventType, UInt32 lParam, UInt32 wParam)
        {
            try
            {
                if (_eventService == null)
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access event service!");
                    return -1;
                }

                if (!Enum.IsDefined(typeof(VMxEventTypeEnum), Enum.ToObject(typeof(VMxEventTypeEnum), eventType)))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Controller {0} sent unknown event type {1}!", controllerId, eventType);
                    return -1;
                }

                if (!_eventService.SendEvent(controllerId, (VMxEventTypeEnum)eventType, lParam, wParam))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send event {0} of controller {1}!", ((VMxEventTypeEnum)eventType).ToString(), controllerId);
                    return -1;
                }

                return 0;
            }
            catch (Exception e)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Exception while sending component event: {0}", e.ToString());
                return -1;
            }
        }
    }
}
