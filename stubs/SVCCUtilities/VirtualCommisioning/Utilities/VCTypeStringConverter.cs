// Stand-in for the utilities library's VCTypeStringConverter: turns text into values.
using System;
using System.Globalization;
using System.Text;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Turns text (e.g. XML attribute values) into values. Text that is not a number of the
    /// type, empty text and null give 0 or false; numbers are read with the invariant culture.
    /// </summary>
    public static class VCTypeStringConverter
    {
        /// <summary>
        /// "true" (any case) and "1" give true, everything else false.
        /// </summary>
        public static bool ToBool(string value)
        {
            if (value == null)
            {
                return false;
            }

            string text = value.Trim();
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads a signed 32-bit number; 0 when the text is none.
        /// </summary>
        public static int ToInt32(string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Reads an unsigned 64-bit number; 0 when the text is none.
        /// </summary>
        public static ulong ToUInt64(string value)
        {
            ulong result;
            return ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// The UTF-16 (little endian, no byte order mark) bytes of the text; null for null.
        /// </summary>
        public static byte[] ToUnicodeByteArray(string value)
        {
            return value == null ? null : Encoding.Unicode.GetBytes(value);
        }
    }
}
