// Stand-in for the outside file-helper library: the ISUResult the helpers hand back.
using Siemens.SAF.Utilities.Interfaces;

namespace Siemens.SAF.Utilities
{
    /// <summary>
    /// Plain implementation of <see cref="ISUResult{T}"/>.
    /// </summary>
    internal sealed class SUResult<T> : ISUResult<T>
    {
        internal SUResult(T value, bool succeeded)
        {
            Value = value;
            Succeeded = succeeded;
        }

        /// <summary>A failed result with the default value.</summary>
        internal static SUResult<T> Failed()
        {
            return new SUResult<T>(default(T), false);
        }

        /// <summary>A successful result holding the value.</summary>
        internal static SUResult<T> Ok(T value)
        {
            return new SUResult<T>(value, true);
        }

        /// <inheritdoc/>
        public bool Succeeded { get; }

        /// <inheritdoc/>
        public T Value { get; }
    }
}
