namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// One middleware event. On the wire it is a VMxEvent (data contract "IVMxEvent").
    /// </summary>
    public interface IVMxEventV1
    {
        /// <summary>
        /// Id of the controller (component) that raised the event; 0 for the middleware.
        /// </summary>
        uint ControllerId { get; }

        /// <summary>
        /// The kind of event.
        /// </summary>
        VMxEventTypeEnum EventType { get; }

        /// <summary>
        /// True if the subscriber should take no action on this event.
        /// </summary>
        bool IsSilent { get; }

        /// <summary>
        /// First raw parameter; its meaning depends on EventType.
        /// </summary>
        uint LParam { get; }

        /// <summary>
        /// Second raw parameter; its meaning depends on EventType.
        /// </summary>
        uint WParam { get; }
    }
}
