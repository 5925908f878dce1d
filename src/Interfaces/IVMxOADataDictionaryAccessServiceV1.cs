using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Typed writes into the data-dictionary catalogs (VMxOADataDictionaryAccessService). Each
    /// call names the catalog owner and the entry; false if the entry is unknown, of another
    /// type or not writable.
    /// </summary>
    [ServiceContract]
    public interface IVMxOADataDictionaryAccessServiceV1
    {
        /// <summary>
        /// Writes a Boolean entry.
        /// </summary>
        [OperationContract]
        bool SetBool(string componentName, string entryName, bool value);

        /// <summary>
        /// Writes an UnsignedInt8 entry.
        /// </summary>
        [OperationContract]
        bool SetUInteger_8Bit(string componentName, string entryName, byte value);

        /// <summary>
        /// Writes an UnsignedInt64 entry.
        /// </summary>
        [OperationContract]
        bool SetUInteger_64Bit(string componentName, string entryName, ulong value);

        /// <summary>
        /// Writes an UnsignedInt64Array entry.
        /// </summary>
        [OperationContract]
        bool SetUIntegerArray_64Bit(string componentName, string entryName, ulong[] value);

        /// <summary>
        /// Writes a String entry.
        /// </summary>
        [OperationContract]
        bool SetString(string componentName, string entryName, string value);

        /// <summary>
        /// Writes a StringArray entry.
        /// </summary>
        [OperationContract]
        bool SetStringArray(string componentName, string entryName, string[] value);
    }
}
