// Stand-in for the outside file-helper library: the result of a file-system call.
namespace Siemens.SAF.Utilities.Interfaces
{
    /// <summary>
    /// A value plus whether the call that produced it succeeded. On failure Value is the default.
    /// </summary>
    public interface ISUResult<T>
    {
        /// <summary>True if the call succeeded.</summary>
        bool Succeeded { get; }

        /// <summary>The value the call produced.</summary>
        T Value { get; }
    }
}
