namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Arguments of an event handler. On the wire it is a VMxEventArgs (data contract
    /// "IVMxEventArgs").
    /// </summary>
    public interface IVMxEventArgsV1
    {
        /// <summary>
        /// The event.
        /// </summary>
        IVMxEventV1 Event { get; }
    }
}
