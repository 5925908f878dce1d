// Stand-in for the utilities library's VCResult: a value together with a success flag, a data
// contract so it can cross the WCF services.
using System.Runtime.Serialization;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// The outcome of an operation. The parameterless constructor gives a failure without a
    /// value; the two-argument constructor sets both, and the value survives a failure.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    [DataContract(Name = "VCResultOf{0}", Namespace = "http://siemens.com/vc/datacontracts")]
    public class VCResult<T> : IVCResult<T>
    {
        /// <summary>
        /// A failed result with the default value.
        /// </summary>
        public VCResult()
        {
            Value = default(T);
            Succeeded = false;
        }

        /// <summary>
        /// A result with the given value and success flag.
        /// </summary>
        /// <param name="value">The value of the operation, kept whether it succeeded or not.</param>
        /// <param name="succeeded">True when the operation succeeded.</param>
        public VCResult(T value, bool succeeded)
        {
            Value = value;
            Succeeded = succeeded;
        }

        /// <summary>
        /// True when the operation succeeded.
        /// </summary>
        [DataMember]
        public bool Succeeded { get; private set; }

        /// <summary>
        /// The value of the operation.
        /// </summary>
        [DataMember]
        public T Value { get; private set; }
    }
}
