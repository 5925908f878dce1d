namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Error reported by a component.
    /// </summary>
    public interface IMWComponentErrorElement
    {
        /// <summary>
        /// Payload of the error.
        /// </summary>
        object Data { get; }
    }
}
