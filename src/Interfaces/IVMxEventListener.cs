namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// In-process receiver of middleware events. The event service takes the handler as a
    /// delegate (RegisterForEvents(listener.OnVCEvent)); this interface only names the method.
    /// </summary>
    public interface IVMxEventListener
    {
        /// <summary>
        /// Called for every event the listener is registered for.
        /// </summary>
        /// <param name="sender">The sender; may be null</param>
        /// <param name="args">The event</param>
        void OnVCEvent(object sender, IVMxEventArgsV1 args);
    }
}
