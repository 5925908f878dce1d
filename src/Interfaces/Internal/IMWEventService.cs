using System;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Middleware side of the event service: sends events (the contract's SendEvent forms) and
    /// registers in-process listeners.
    /// </summary>
    public interface IMWEventService : IVMxEventServiceV1
    {
        /// <summary>
        /// Sender through which the components raise their events.
        /// </summary>
        IMWComponentEventSender ComponentEventSender { get; }

        /// <summary>
        /// The contract's SendEvent with its two parameters, here with wParam optional (0), as
        /// callers that send one parameter use it.
        /// </summary>
        new bool SendEvent(VMxEventTypeEnum eventType, uint lParam, uint wParam = 0);

        /// <summary>
        /// Registers an in-process listener for all events.
        /// </summary>
        void RegisterForEvents(EventHandler<IVMxEventArgsV1> onVCEventDelegate);

        /// <summary>
        /// Removes an in-process listener.
        /// </summary>
        void UnregisterForEvents(EventHandler<IVMxEventArgsV1> onVCEventDelegate);
    }
}
