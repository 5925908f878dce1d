using System;
using System.Globalization;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
	/// <summary>
	/// This class provides functionality to convert a timeout value into an uint
	/// </summary>
	public static class VMxTimeoutToUIntConverter
	{
		/// <summary>
		/// Convert the given string containing a timeout value into an uint value
		///
		/// Conversion follows the following:
		/// "INFINITE"    => 4294967295 (uint.MaxValue)
		/// value         => 0 to 4294967295 (uint.MaxValue) if possible, otherwise 0 is returned
		/// </summary>
		/// <param name="data">The value to convert</param>
		/// <returns>The converted uint value</returns>
		public static uint FromString(string data)
		{
			// Zero is the result for every failed conversion, so a bad value cannot be told apart
			// from a real "0".
			uint value = 0;

			// The match is exact and case-sensitive; "infinite" is handed to the parser and yields
			// 0.
			if ("INFINITE" == data)
			{
				value = uint.MaxValue;
			}
			else
			{
				try
				{
					// Invariant culture keeps parsing independent of the machine's locale.
					// Negative text or values above 4294967295 overflow and return 0.
					value = uint.Parse(data, CultureInfo.InvariantCulture);
				}
				catch (FormatException)
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to convert timeout value (invalid format)!");
				}
				catch (OverflowException)
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to convert timeout value (overflow)!");
				}
				catch (ArgumentNullException)
				{
					VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to convert timeout value (argument is null)!");
				}
			}
			return value;
		}
	}
}
