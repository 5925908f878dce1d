namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// Error payload carrying one Int32 (e.g. the id of a process that locks a file).
    /// </summary>
    public interface IMWErrorWithInt32Parameter
    {
        /// <summary>
        /// The Int32 payload.
        /// </summary>
        int Data { get; }
    }
}
