using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// The OA data dictionary: catalogs of named, typed values in shared memory, one catalog per
    /// component, plus the middleware's own dynamic catalog.
    /// </summary>
    public interface IMWOADataDictionaryAccessService
    {
        /// <summary>
        /// Creates a dynamic (writable, growing) catalog together with its shared memory.
        /// </summary>
        /// <param name="componentName">Component that owns the catalog.</param>
        /// <param name="catalogName">Name of the catalog (shared memory).</param>
        /// <returns><c>true</c> on success</returns>
        bool CreateDynamicDataDictionaryAndCreateSharedMemory(string componentName, string catalogName);

        /// <summary>
        /// Opens a catalog that a component created and keeps it for lookups.
        /// </summary>
        /// <param name="componentName">Component that owns the catalog.</param>
        /// <param name="catalogName">Name of the catalog (shared memory).</param>
        /// <returns><c>true</c> on success</returns>
        bool CreateAndCacheDataDictionary(string componentName, string catalogName);

        /// <summary>
        /// Closes all cached catalogs except the dynamic ones.
        /// </summary>
        /// <returns><c>true</c> on success</returns>
        bool CloseDataDictionariesExceptDynamic();

        /// <summary>
        /// Adds an entry to a dynamic catalog.
        /// </summary>
        /// <param name="catalogName">Component or catalog name of the dynamic catalog.</param>
        /// <param name="entryName">Name of the new entry.</param>
        /// <param name="visibility">Visibility to OA clients.</param>
        /// <param name="access">Access of OA clients.</param>
        /// <param name="dataType">Type of the value.</param>
        /// <param name="capacity">Number of elements of an array type; scalars hold one.</param>
        /// <returns><c>true</c> on success</returns>
        bool AddDataDictionaryEntry(string catalogName, string entryName, VMxOAVisibilityEnum visibility, VMxOAAccessEnum access,
                                    VMxOADataTypeEnum dataType, uint capacity = 1);

        /// <summary>
        /// Looks up an access path, first by exact name, then against the pattern records.
        /// </summary>
        /// <param name="accessPath">The searched entry name.</param>
        IVCResult<IMWOADictionaryMatch> SearchAccessPath(string accessPath);

        /// <summary>
        /// The record with the given unique id.
        /// </summary>
        /// <param name="uniqueID">Unique id of the record.</param>
        IVCResult<IMWOADictionaryRecord> GetRecordByUniqueID(uint uniqueID);

        /// <summary>
        /// Reads a value.
        /// </summary>
        /// <typeparam name="T">Type of the value; must fit the entry's type.</typeparam>
        /// <param name="catalogName">Component or catalog name.</param>
        /// <param name="entryName">Name of the entry.</param>
        IVCResult<T> GetValue<T>(string catalogName, string entryName);

        /// <summary>
        /// Reads a String entry.
        /// </summary>
        /// <param name="catalogName">Component or catalog name.</param>
        /// <param name="entryName">Name of the entry.</param>
        IVCResult<string> GetString(string catalogName, string entryName);

        /// <summary>
        /// Reads an UnsignedInt64 entry.
        /// </summary>
        /// <param name="catalogName">Component or catalog name.</param>
        /// <param name="entryName">Name of the entry.</param>
        IVCResult<ulong> GetUInteger_64Bit(string catalogName, string entryName);

        /// <summary>
        /// Writes a value.
        /// </summary>
        /// <typeparam name="T">Type of the value; must fit the entry's type.</typeparam>
        /// <param name="catalogName">Component or catalog name.</param>
        /// <param name="entryName">Name of the entry.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> on success</returns>
        bool SetValue<T>(string catalogName, string entryName, T value);
    }
}
