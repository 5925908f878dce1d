// Stand-in for the utilities library's VCTypeDoubleConverter: turns floating point numbers into
// whole numbers.
using System;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Turns floating point numbers into whole numbers: rounded to the nearest one, values
    /// outside the target range give the nearest bound, NaN gives 0.
    /// </summary>
    public static class VCTypeDoubleConverter
    {
        /// <summary>
        /// The value as a signed 32-bit number.
        /// </summary>
        public static int ToInt32(double value)
        {
            return (int)Limit(value, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// The value as a signed 64-bit number.
        /// </summary>
        public static long ToInt64(double value)
        {
            double rounded = Limit(value, long.MinValue, long.MaxValue);
            // long.MaxValue is not exact as a double; its double rounds up past the range.
            return rounded >= long.MaxValue ? long.MaxValue : (long)rounded;
        }

        /// <summary>
        /// The value as an unsigned 32-bit number.
        /// </summary>
        public static uint ToUInt32(double value)
        {
            return (uint)Limit(value, uint.MinValue, uint.MaxValue);
        }

        private static double Limit(double value, double minimum, double maximum)
        {
            if (double.IsNaN(value))
            {
                return 0;
            }

            double rounded = Math.Round(value);
            if (rounded < minimum)
            {
                return minimum;
            }
            if (rounded > maximum)
            {
                return maximum;
            }
            return rounded;
        }
    }
}
