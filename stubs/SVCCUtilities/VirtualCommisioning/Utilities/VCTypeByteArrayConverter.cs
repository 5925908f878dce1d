// Stand-in for the utilities library's VCTypeByteArrayConverter: turns bytes into text.
using System.Text;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Turns bytes into text.
    /// </summary>
    public static class VCTypeByteArrayConverter
    {
        /// <summary>
        /// Reads UTF-16 (little endian, no byte order mark) bytes as text; null for null.
        /// </summary>
        public static string ToUnicodeString(byte[] value)
        {
            return value == null ? null : Encoding.Unicode.GetString(value);
        }
    }
}
