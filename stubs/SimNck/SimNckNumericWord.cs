// Stand-in for the NC kernel's numeric-value exchange with OA clients: the 64-bit word that
// ReadNumericData answers (entry ReadNumericDataResult) and WriteNumericData takes (the
// middleware's WriteNumericDataValue), converted to and from the scalar types of a catalog.
using System;
using System.Globalization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// The word holds a value in the representation of the type the client names with the
    /// command: integer types as the value sign- (signed types) or zero-extended to 64 bits,
    /// Boolean as 0 or 1, Float as its IEEE 754 bits in the low 32 bits, Double as its IEEE 754
    /// bits. Between that type and the entry's type values convert by number: integers within
    /// the target's range, floating values to integers only when whole and in range.
    /// </summary>
    internal static class SimNckNumericWord
    {
        /// <summary>
        /// Bytes a scalar value of the type takes in a catalog; -1 for other types.
        /// </summary>
        public static int SizeOf(VMxOADataTypeEnum dataType)
        {
            switch (dataType)
            {
                case VMxOADataTypeEnum.Boolean:
                case VMxOADataTypeEnum.SignedInt8:
                case VMxOADataTypeEnum.UnsignedInt8: return 1;
                case VMxOADataTypeEnum.SignedInt16:
                case VMxOADataTypeEnum.UnsignedInt16: return 2;
                case VMxOADataTypeEnum.SignedInt32:
                case VMxOADataTypeEnum.UnsignedInt32:
                case VMxOADataTypeEnum.Float: return 4;
                case VMxOADataTypeEnum.SignedInt64:
                case VMxOADataTypeEnum.UnsignedInt64:
                case VMxOADataTypeEnum.Double: return 8;
                default: return -1;
            }
        }

        /// <summary>
        /// The CLR type of a scalar value of the type; null for other types.
        /// </summary>
        public static Type ClrType(VMxOADataTypeEnum dataType)
        {
            switch (dataType)
            {
                case VMxOADataTypeEnum.Boolean: return typeof(bool);
                case VMxOADataTypeEnum.SignedInt8: return typeof(sbyte);
                case VMxOADataTypeEnum.UnsignedInt8: return typeof(byte);
                case VMxOADataTypeEnum.SignedInt16: return typeof(short);
                case VMxOADataTypeEnum.UnsignedInt16: return typeof(ushort);
                case VMxOADataTypeEnum.SignedInt32: return typeof(int);
                case VMxOADataTypeEnum.UnsignedInt32: return typeof(uint);
                case VMxOADataTypeEnum.SignedInt64: return typeof(long);
                case VMxOADataTypeEnum.UnsignedInt64: return typeof(ulong);
                case VMxOADataTypeEnum.Float: return typeof(float);
                case VMxOADataTypeEnum.Double: return typeof(double);
                default: return null;
            }
        }

        /// <summary>
        /// The type a command names, by member name ("Double") or number ("11"); only the scalar
        /// number types.
        /// </summary>
        public static bool TryParseType(string text, out VMxOADataTypeEnum dataType)
        {
            return Enum.TryParse(text, false, out dataType) && Enum.IsDefined(typeof(VMxOADataTypeEnum), dataType) && SizeOf(dataType) > 0;
        }

        /// <summary>
        /// Puts an entry's value into a word in the representation of the given type.
        /// </summary>
        public static bool TryToWord(object entryValue, VMxOADataTypeEnum wordType, out ulong word)
        {
            word = 0;
            object value;
            if (!TryConvert(entryValue, wordType, out value))
            {
                return false;
            }

            switch (wordType)
            {
                case VMxOADataTypeEnum.Boolean: word = (bool)value ? 1UL : 0UL; break;
                case VMxOADataTypeEnum.Float: word = BitConverter.ToUInt32(BitConverter.GetBytes((float)value), 0); break;
                case VMxOADataTypeEnum.Double: word = unchecked((ulong)BitConverter.DoubleToInt64Bits((double)value)); break;
                case VMxOADataTypeEnum.SignedInt8:
                case VMxOADataTypeEnum.SignedInt16:
                case VMxOADataTypeEnum.SignedInt32:
                case VMxOADataTypeEnum.SignedInt64: word = unchecked((ulong)Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                default: word = Convert.ToUInt64(value, CultureInfo.InvariantCulture); break;
            }

            return true;
        }

        /// <summary>
        /// Takes a value out of a word in the representation of the given type and converts it
        /// to the entry's type.
        /// </summary>
        public static bool TryFromWord(ulong word, VMxOADataTypeEnum wordType, VMxOADataTypeEnum entryType, out object entryValue)
        {
            entryValue = null;
            object number;
            switch (wordType)
            {
                case VMxOADataTypeEnum.Boolean:
                    if (word > 1)
                    {
                        return false;
                    }
                    number = word == 1;
                    break;
                case VMxOADataTypeEnum.Float:
                    if (word > uint.MaxValue)
                    {
                        return false;
                    }
                    number = BitConverter.ToSingle(BitConverter.GetBytes((uint)word), 0);
                    break;
                case VMxOADataTypeEnum.Double:
                    number = BitConverter.Int64BitsToDouble(unchecked((long)word));
                    break;
                case VMxOADataTypeEnum.SignedInt8:
                case VMxOADataTypeEnum.SignedInt16:
                case VMxOADataTypeEnum.SignedInt32:
                case VMxOADataTypeEnum.SignedInt64:
                    // The signed value as sent must itself fit the named type.
                    if (!TryConvert(unchecked((long)word), wordType, out number))
                    {
                        return false;
                    }
                    break;
                default:
                    if (!TryConvert(word, wordType, out number))
                    {
                        return false;
                    }
                    break;
            }

            return TryConvert(number, entryType, out entryValue);
        }

        /// <summary>
        /// Converts a number (any scalar CLR number or bool) to the CLR type of the target type
        /// when the target can hold it.
        /// </summary>
        public static bool TryConvert(object number, VMxOADataTypeEnum targetType, out object value)
        {
            value = null;
            Type targetClrType = ClrType(targetType);
            if (number == null || targetClrType == null)
            {
                return false;
            }

            bool isFloating = number is float || number is double;
            double floating = isFloating ? Convert.ToDouble(number, CultureInfo.InvariantCulture) : 0.0;
            if (targetType == VMxOADataTypeEnum.Float || targetType == VMxOADataTypeEnum.Double)
            {
                double d = isFloating ? floating : Convert.ToDouble(number is bool ? ((bool)number ? 1 : 0) : number, CultureInfo.InvariantCulture);
                if (targetType == VMxOADataTypeEnum.Double)
                {
                    value = d;
                    return true;
                }
                float f = (float)d;
                if (float.IsInfinity(f) && !double.IsInfinity(d))
                {
                    return false;
                }
                value = f;
                return true;
            }

            decimal integer;
            if (isFloating)
            {
                if (double.IsNaN(floating) || double.IsInfinity(floating) || Math.Floor(floating) != floating || Math.Abs(floating) >= 2e19)
                {
                    return false;
                }
                integer = (decimal)floating;
            }
            else
            {
                integer = number is bool ? ((bool)number ? 1m : 0m) : Convert.ToDecimal(number, CultureInfo.InvariantCulture);
            }

            if (targetType == VMxOADataTypeEnum.Boolean)
            {
                if (integer != 0m && integer != 1m)
                {
                    return false;
                }
                value = integer == 1m;
                return true;
            }

            decimal min;
            decimal max;
            GetRange(targetType, out min, out max);
            if (integer < min || integer > max)
            {
                return false;
            }

            value = Convert.ChangeType(integer, targetClrType, CultureInfo.InvariantCulture);
            return true;
        }

        private static void GetRange(VMxOADataTypeEnum dataType, out decimal min, out decimal max)
        {
            switch (dataType)
            {
                case VMxOADataTypeEnum.SignedInt8: min = sbyte.MinValue; max = sbyte.MaxValue; break;
                case VMxOADataTypeEnum.UnsignedInt8: min = byte.MinValue; max = byte.MaxValue; break;
                case VMxOADataTypeEnum.SignedInt16: min = short.MinValue; max = short.MaxValue; break;
                case VMxOADataTypeEnum.UnsignedInt16: min = ushort.MinValue; max = ushort.MaxValue; break;
                case VMxOADataTypeEnum.SignedInt32: min = int.MinValue; max = int.MaxValue; break;
                case VMxOADataTypeEnum.UnsignedInt32: min = uint.MinValue; max = uint.MaxValue; break;
                case VMxOADataTypeEnum.SignedInt64: min = long.MinValue; max = long.MaxValue; break;
                default: min = ulong.MinValue; max = ulong.MaxValue; break;
            }
        }
    }
}
