namespace Siemens.VirtualPlatform.Middleware
{
    using System;
    using Siemens.SAF.Libraries.Infrastructure.BTrace;
    using Siemens.VirtualPlatform.Middleware;
    using Siemens.VirtualPlatform.Middleware.Interfaces;

    /// <summary>
    /// Encapsulatet function to get matching VmxOA data type
    /// for related C# type
    /// </summary>
    public static class VMxTypToOADataTypeEnumConverter
    {
        /// <summary>
        /// A method to get matching VmxOA data type
        /// for related C# type
        /// </summary>
        /// <param name="value">generic object with type to check</param>
        /// <returns>matching VMxOADataTypeEnum containing infos about object</returns>
        public static VMxOADataTypeEnum GetObjectType(object value)
        {
            VMxOADataTypeEnum singleDataType = VMxOADataTypeEnum.Unknown;
            // A null value throws NullReferenceException here.
            var type = value.GetType();

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int64: singleDataType = VMxOADataTypeEnum.SignedInt64; break;
                case TypeCode.UInt64: singleDataType = VMxOADataTypeEnum.UnsignedInt64; break;
                case TypeCode.Int32: singleDataType = VMxOADataTypeEnum.SignedInt32; break;
                case TypeCode.UInt32: singleDataType = VMxOADataTypeEnum.UnsignedInt32; break;
                case TypeCode.Int16: singleDataType = VMxOADataTypeEnum.SignedInt16; break;
                case TypeCode.UInt16: singleDataType = VMxOADataTypeEnum.UnsignedInt16; break;
                case TypeCode.Boolean: singleDataType = VMxOADataTypeEnum.Boolean; break;
                // Byte, SByte, floating point, string and array types are not mapped and return
                // Unknown after tracing an error.
                default:
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Unknown Type " + value.GetType());
                    break;
            }

            return singleDataType;
        }
    }
}
