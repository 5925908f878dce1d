using System;
using System.Collections.Generic;
using System.Globalization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.SVCCOA;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Reads the value of one OA command parameter. Every getter first checks the parameter's
    /// type text (VMxOACommandDefinitions.ParamType*, compared without case) and only then
    /// converts the value text. Numbers are decimal or hexadecimal with a "0x" prefix; a
    /// "uint64array" value is a list of such numbers separated by commas, semicolons or white
    /// space. A parameter without value text (an empty XML element) reads as the empty text.
    /// </summary>
    public class VMxOAParamHelper
    {
        private static readonly char[] ListSeparators = { ',', ';', ' ', '\t', '\r', '\n' };

        private readonly parameter _parameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOAParamHelper"/> class.
        /// </summary>
        /// <param name="commandParameter">The parameter to read.</param>
        public VMxOAParamHelper(parameter commandParameter)
        {
            _parameter = commandParameter;
        }

        /// <summary>
        /// Value of a "string" parameter.
        /// </summary>
        public IVCResult<string> GetString()
        {
            if (!HasType(VMxOACommandDefinitions.ParamTypeString))
            {
                return new VCResult<string>();
            }

            return new VCResult<string>(ValueText, true);
        }

        /// <summary>
        /// Value of a "bool" parameter: true/false or 1/0.
        /// </summary>
        public IVCResult<bool> GetBool()
        {
            if (!HasType(VMxOACommandDefinitions.ParamTypeBool))
            {
                return new VCResult<bool>();
            }

            string text = ValueText.Trim();
            if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
            {
                return new VCResult<bool>(true, true);
            }
            if (text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase))
            {
                return new VCResult<bool>(false, true);
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Parameter {0} is no bool: {1}", _parameter.name, text);
            return new VCResult<bool>();
        }

        /// <summary>
        /// Value of a "uint32" parameter.
        /// </summary>
        public IVCResult<uint> GetUInt32()
        {
            if (!HasType(VMxOACommandDefinitions.ParamTypeUInt32))
            {
                return new VCResult<uint>();
            }

            if (!TryParseNumber(ValueText, out ulong number) || number > uint.MaxValue)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Parameter {0} is no uint32: {1}", _parameter.name, ValueText);
                return new VCResult<uint>();
            }

            return new VCResult<uint>((uint)number, true);
        }

        /// <summary>
        /// Values of a "uint64array" parameter.
        /// </summary>
        public IVCResult<List<ulong>> GetUInt64List()
        {
            if (!HasType(VMxOACommandDefinitions.ParamTypeUInt64Array))
            {
                return new VCResult<List<ulong>>();
            }

            var values = new List<ulong>();
            foreach (string item in ValueText.Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!TryParseNumber(item, out ulong number))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Parameter {0} holds no uint64: {1}", _parameter.name, item);
                    return new VCResult<List<ulong>>();
                }
                values.Add(number);
            }

            return new VCResult<List<ulong>>(values, true);
        }

        private string ValueText
        {
            get { return _parameter.Value ?? string.Empty; }
        }

        private bool HasType(string expectedType)
        {
            if (_parameter == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Parameter is missing!");
                return false;
            }

            if (!string.Equals(_parameter.type, expectedType, StringComparison.OrdinalIgnoreCase))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Parameter {0} has type {1}, expected {2}!", _parameter.name, _parameter.type, expectedType);
                return false;
            }

            return true;
        }

        private static bool TryParseNumber(string text, out ulong number)
        {
            number = 0;
            if (text == null)
            {
                return false;
            }

            string trimmed = text.Trim();
            if (trimmed.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return ulong.TryParse(trimmed.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number);
            }

            return ulong.TryParse(trimmed, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }
    }
}
