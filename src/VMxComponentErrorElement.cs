/*
 * Records one component error: which component raised it, the error type, and an optional payload.
 * The properties have private setters, so the values are fixed once constructed. VMxErrorHelper
 * expects the payload of a ProcessLocked error to be an IMWErrorWithInt32Parameter that carries a
 * process id.
 */
namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using System.Globalization;

    using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

    public class VMxComponentErrorElement : IMWComponentErrorElement
    {
        public UInt32 ComponentId
        {
            get;
            private set;
        }

        public MWErrorType Type
        {
            get;
            private set;
        }

        public Object Data
        {
            get;
            private set;
        }

        /// <summary>
        /// The default instance stands for "no error" from component 0. Data holds a boxed integer
        /// 0 rather than null.
        /// </summary>
        public VMxComponentErrorElement()
        {
            ComponentId = 0;
            Type = MWErrorType.NoError;
            Data = 0;
        }

        public VMxComponentErrorElement(UInt32 componentId, MWErrorType type, Object data)
        {
            ComponentId = componentId;
            Type = type;
            Data = data;
        }

        public override string ToString()
        {
            // Uses invariant culture so the text is the same on every locale. Data is formatted
            // through its own ToString.
            return string.Format(CultureInfo.InvariantCulture, "VMxComponentErrorElement: ComponentId: {0}, Type: {1}, Data: {2}", ComponentId, Type, Data.ToString());
        }
    }
}
