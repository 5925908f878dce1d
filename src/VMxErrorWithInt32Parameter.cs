/*
 * An immutable error value made of an error type and a single int payload. VMxErrorHelper reads
 * this payload as a process id when the type is ProcessLocked.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System.Globalization;

    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    public class VMxErrorWithInt32Parameter : IMWErrorWithInt32Parameter
    {
        public MWErrorType Type
        {
            get;
            private set;
        }

        public int Data
        {
            get;
            private set;
        }

        /// <summary>
        /// The default instance means "no error" with payload 0.
        /// </summary>
        public VMxErrorWithInt32Parameter()
        {
            Type = MWErrorType.NoError;
            Data = 0;
        }

        public VMxErrorWithInt32Parameter(MWErrorType type, int data)
        {
            Type = type;
            Data = data;
        }

        public override string ToString()
        {
            // Formats with invariant culture, so the payload digits do not depend on the current
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "VCErrorWithInt32Parameter: Type: {0}, Data: {1}", Type, Data);
        }
    }
}
