/*
 * Delivers events synchronously. Each send builds a VMxEvent and hands it straight to the listener
 * on the calling thread, so the call returns only after the listener's handler has run. The two
 * send methods behave the same way.
 */
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxEventSynchronalStrategy : IMWEventStrategy
    {
        private readonly IVMxEventListener _vcEventListener;

        public VMxEventSynchronalStrategy(IVMxEventListener eventListener)
        {
            _vcEventListener = eventListener;
        }

        public bool SendEvent(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
        {
            // Nothing is queued here; plain sends take the same blocking path as the waiting
            // variant.
            return SendEventAndWaitForProcessing(nControllerId, eventType, lParam, wParam, silent);
        }

        public bool SendEventAndWaitForProcessing(uint nControllerId, VMxEventTypeEnum eventType, uint lParam, uint wParam, bool silent)
        {
            var vcEvent = new VMxEvent(nControllerId, eventType, lParam, wParam, silent);

            if (_vcEventListener != null)
            {
                // The sender is passed as null, so listeners cannot tell from the sender which
                // strategy raised the event.
                _vcEventListener.OnVCEvent(null, new VMxEventArgs(vcEvent));
            }

            // The result is true even when no listener is set, so it does not show that the event
            // was delivered.
            return true;
        }
    }
}
