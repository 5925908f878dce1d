// Stand-in for the utilities library's IVCResult: a value together with a success flag.
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// The outcome of an operation: whether it succeeded and the value it produced. The value is
    /// kept on failure too, so a caller may read what was gathered before the failure.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public interface IVCResult<T>
    {
        /// <summary>
        /// True when the operation succeeded.
        /// </summary>
        bool Succeeded { get; }

        /// <summary>
        /// The value of the operation; default(T) when none was given.
        /// </summary>
        T Value { get; }
    }
}
