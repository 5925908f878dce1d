// Stand-in for the utilities library's VCTypeLongConverter: narrows 64-bit numbers.
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Narrows 64-bit numbers; values outside the target range give the nearest bound.
    /// </summary>
    public static class VCTypeLongConverter
    {
        /// <summary>
        /// The value as a signed 32-bit number, limited to its range.
        /// </summary>
        public static int ToInt32(long value)
        {
            if (value > int.MaxValue)
            {
                return int.MaxValue;
            }
            if (value < int.MinValue)
            {
                return int.MinValue;
            }
            return (int)value;
        }
    }
}
