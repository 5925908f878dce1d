using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware.OA
{
    /// <summary>
    /// The OA data dictionary: catalogs of named values, each catalog held in a named
    /// memory-mapped file so that its owner, the middleware and OA clients share the values.
    /// A catalog belongs to a component and is addressed by the component name or by the name of
    /// its map. The middleware makes and fills dynamic catalogs itself ("SVCC" in "OA_SVCC");
    /// a component writes its own catalog and the middleware opens it by the name given in
    /// vmxbackend.xml (catalogs/catalog).
    ///
    /// Catalog layout (all numbers little-endian; text UTF-16LE, NUL-padded, no terminator
    /// needed when full; offsets in bytes):
    ///   Header, 32 bytes at 0:
    ///     0  uint32 magic 0x44444D56 (the bytes "VMDD")   4  uint32 layout version = 1
    ///     8  uint32 record capacity C (slots in the table) 12  uint32 record count N (N &lt;= C)
    ///    16  uint32 value area offset = 32 + C * 352       20  uint32 value area size in bytes
    ///    24  uint32 value area bytes used (next free value = offset + used)   28  uint32 0
    ///   Record i, 352 bytes at 32 + i * 352:
    ///     0  name, 128 UTF-16 units                       256  uint32 unique id
    ///   260  int32 type (VMxOADataTypeEnum)               264  int32 access (VMxOAAccessEnum)
    ///   268  int32 visibility (VMxOAVisibilityEnum)       272  uint32 capacity (element count, 1 for scalars)
    ///   276  uint32 value offset from the start of the map 280  int32 source (MWOASourceEnum)
    ///   284  owning component name, 32 UTF-16 units       348  uint32 0
    ///   Codes: type 1 Boolean, 2 SignedInt8, 3 UnsignedInt8, 4 SignedInt16, 5 UnsignedInt16,
    ///     6 SignedInt32, 7 UnsignedInt32, 8 SignedInt64, 9 UnsignedInt64, 10 Float, 11 Double,
    ///     12 String, 13 StringArray, 14 UnsignedInt64Array; access 0 Read, 1 ReadWrite (the Set
    ///     calls refuse Read entries); visibility 0 Public, any other value hides the entry
    ///     from OA clients; source 0 the owner's own entry, 1 LINK, 2 added by the middleware.
    ///   Values, at their offsets (8-byte aligned when the middleware places them):
    ///     Boolean 1 byte (0/1); (Un)signedInt8 1, 16 2, 32 4, 64 8 bytes; Float 4, Double 8 (IEEE 754);
    ///     String: uint32 length L (&lt;= 256), then 256 UTF-16 units (516 bytes);
    ///     arrays (UnsignedInt64Array, StringArray): uint32 count (&lt;= capacity), uint32 0, then
    ///     capacity elements as above.
    /// A writer fills a record completely before it raises N; records are never removed, so
    /// readers pick up new records by N. A name starting with '^' makes a pattern record: the
    /// rest of the name is a .NET regular expression that must match a whole searched name; the
    /// owner then adds the concrete record on the perform command AddCatalogEntry and reports it
    /// in its entries LastError (SignedInt8, 4 = unknown name) and LastAddedVariable
    /// (UnsignedInt32, unique id). A record with source MWOASourceEnum_LINK holds the unique id
    /// (UnsignedInt32) of the record it stands for. Unique ids are unique over all catalogs:
    /// components use ids below 0x80000000, dynamic catalogs 0x80000000 + (catalog number &lt;&lt; 16)
    /// + record index. Entries the middleware reads from component catalogs: LastError,
    /// LastErrorData (SignedInt32), LastAddedVariable, Events (UnsignedInt64 event bits),
    /// ReadNumericDataResult (UnsignedInt64, answer to ReadNumericData); GetValue converts
    /// integers to any integer type that holds the value.
    /// </summary>
    public class VMxOADataDictionaryAccessService : IMWOADataDictionaryAccessService, IMWOACatalogInfoService,
                                                    IVMxOADataDictionaryAccessServiceV1, IDisposable
    {
        private const uint DynamicRecordCapacity = 64;
        private const uint DynamicValueAreaSize = 64 * 1024;
        private const uint DynamicUniqueIdBase = 0x80000000;

        private readonly object _syncRoot = new object();
        private readonly List<VMxOADataDictionaryCatalog> _catalogs = new List<VMxOADataDictionaryCatalog>();
        private readonly IMWEventService _eventService;
        private uint _dynamicCatalogCount;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOADataDictionaryAccessService"/> class.
        /// </summary>
        /// <param name="eventService">Receives OADataDictionaryChange (and the preview before
        /// catalogs close) whenever the set of catalogs changes.</param>
        public VMxOADataDictionaryAccessService(IMWEventService eventService)
        {
            _eventService = eventService;
        }

        #region Catalogs

        /// <summary>
        /// Creates the middleware's own catalog in a new named map, or empties it when it exists.
        /// </summary>
        /// <param name="componentName">Name the catalog is addressed by, e.g. "SVCC".</param>
        /// <param name="catalogName">Name of the memory-mapped file, e.g. "OA_SVCC".</param>
        public bool CreateDynamicDataDictionaryAndCreateSharedMemory(string componentName, string catalogName)
        {
            if (string.IsNullOrEmpty(componentName) || string.IsNullOrEmpty(catalogName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid catalog name!");
                return false;
            }

            lock (_syncRoot)
            {
                VMxOADataDictionaryCatalog existing = _catalogs.FirstOrDefault(c => c.ComponentName == componentName || c.CatalogName == catalogName);
                if (existing != null)
                {
                    if (!existing.IsDynamic || existing.ComponentName != componentName || existing.CatalogName != catalogName)
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog {0} - {1} clashes with an existing one!", componentName, catalogName);
                        return false;
                    }

                    existing.Reset(DynamicRecordCapacity, DynamicValueAreaSize);
                }
                else
                {
                    uint uniqueIdBase = DynamicUniqueIdBase + (_dynamicCatalogCount << 16);
                    IVCResult<VMxOADataDictionaryCatalog> createResult = VMxOADataDictionaryCatalog.CreateDynamic(componentName, catalogName, uniqueIdBase,
                                                                                                                DynamicRecordCapacity, DynamicValueAreaSize);
                    if (!createResult.Succeeded)
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't create catalog {0}!", catalogName);
                        return false;
                    }

                    _dynamicCatalogCount++;
                    _catalogs.Add(createResult.Value);
                }
            }

            SendEvent(VMxEventTypeEnum.OADataDictionaryChange);
            return true;
        }

        /// <summary>
        /// Opens the catalog that a component has written into the named map and caches it.
        /// </summary>
        /// <param name="componentName">Owning component; the catalog is addressed by it.</param>
        /// <param name="catalogName">Name of the memory-mapped file.</param>
        public bool CreateAndCacheDataDictionary(string componentName, string catalogName)
        {
            if (string.IsNullOrEmpty(componentName) || string.IsNullOrEmpty(catalogName))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid catalog name!");
                return false;
            }

            lock (_syncRoot)
            {
                VMxOADataDictionaryCatalog existing = _catalogs.FirstOrDefault(c => c.ComponentName == componentName || c.CatalogName == catalogName);
                if (existing != null)
                {
                    if (existing.IsDynamic || existing.ComponentName != componentName || existing.CatalogName != catalogName)
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog {0} - {1} clashes with an existing one!", componentName, catalogName);
                        return false;
                    }

                    return true;
                }

                IVCResult<VMxOADataDictionaryCatalog> openResult = VMxOADataDictionaryCatalog.Open(componentName, catalogName);
                if (!openResult.Succeeded)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't open catalog {0} of {1}!", catalogName, componentName);
                    return false;
                }

                _catalogs.Add(openResult.Value);
            }

            SendEvent(VMxEventTypeEnum.OADataDictionaryChange);
            return true;
        }

        /// <summary>
        /// Closes every catalog that a component owns; the dynamic catalogs stay.
        /// </summary>
        public bool CloseDataDictionariesExceptDynamic()
        {
            SendEvent(VMxEventTypeEnum.PreviewOADataDictionaryChange);

            lock (_syncRoot)
            {
                foreach (VMxOADataDictionaryCatalog catalog in _catalogs.Where(c => !c.IsDynamic))
                {
                    catalog.Dispose();
                }
                _catalogs.RemoveAll(c => !c.IsDynamic);
            }

            SendEvent(VMxEventTypeEnum.OADataDictionaryChange);
            return true;
        }

        /// <summary>
        /// Adds an entry to a dynamic catalog. Adding an entry that exists with the same
        /// definition succeeds and changes nothing.
        /// </summary>
        /// <param name="catalogName">Component or map name of the dynamic catalog.</param>
        /// <param name="entryName">Name of the new entry.</param>
        /// <param name="visibility">Visibility to OA clients.</param>
        /// <param name="access">Access of OA clients.</param>
        /// <param name="dataType">Type of the value.</param>
        /// <param name="capacity">Elements of an array type (0 counts as 1); scalars hold one.</param>
        public bool AddDataDictionaryEntry(string catalogName, string entryName, VMxOAVisibilityEnum visibility, VMxOAAccessEnum access,
                                           VMxOADataTypeEnum dataType, uint capacity = 1)
        {
            if (string.IsNullOrEmpty(entryName) || VMxOADataDictionaryCatalog.ClrType(dataType) == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid entry {0} of type {1}!", entryName, dataType);
                return false;
            }

            uint elementCount = VMxOADataDictionaryCatalog.ClrType(dataType).IsArray ? Math.Max(capacity, 1u) : 1u;

            lock (_syncRoot)
            {
                VMxOADataDictionaryCatalog catalog = FindCatalog(catalogName);
                if (catalog == null || !catalog.IsDynamic)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No dynamic catalog {0}!", catalogName);
                    return false;
                }

                VMxOADictionaryRecord existing = catalog.Records.FirstOrDefault(r => r.Name == entryName);
                if (existing != null)
                {
                    bool sameDefinition = existing.DataType == dataType && existing.Access == access &&
                                          existing.Visibility == visibility && existing.Capacity == elementCount;
                    if (!sameDefinition)
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Entry {0} exists with another definition!", entryName);
                    }
                    return sameDefinition;
                }

                return catalog.AddRecord(entryName, visibility, access, dataType, elementCount, MWOASourceEnum.MWOASourceEnum_MIDDLEWARE).Succeeded;
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Finds the record of an access path: an exact record of any catalog first, else the
        /// first pattern record that matches (RegularExpressionMatch set).
        /// </summary>
        public IVCResult<IMWOADictionaryMatch> SearchAccessPath(string accessPath)
        {
            if (string.IsNullOrEmpty(accessPath))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid access path!");
                return new VCResult<IMWOADictionaryMatch>();
            }

            lock (_syncRoot)
            {
                List<VMxOADictionaryRecord> records = _catalogs.SelectMany(c => c.Records).ToList();

                VMxOADictionaryRecord exact = records.FirstOrDefault(r => !r.IsPattern && r.Name == accessPath);
                if (exact != null)
                {
                    return new VCResult<IMWOADictionaryMatch>(new VMxOADictionaryMatch(exact, false), true);
                }

                foreach (VMxOADictionaryRecord pattern in records.Where(r => r.IsPattern))
                {
                    try
                    {
                        if (Regex.IsMatch(accessPath, "^(?:" + pattern.Name.Substring(1) + ")$"))
                        {
                            return new VCResult<IMWOADictionaryMatch>(new VMxOADictionaryMatch(pattern, true), true);
                        }
                    }
                    catch (ArgumentException e)
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Invalid pattern record {0}: {1}", pattern.Name, e.Message);
                    }
                }
            }

            VMxBTracer.Text(SLBTraceLevelProvider.Wrn(), "No record for {0}!", accessPath);
            return new VCResult<IMWOADictionaryMatch>();
        }

        /// <summary>
        /// Finds a record by its unique id in any catalog.
        /// </summary>
        public IVCResult<IMWOADictionaryRecord> GetRecordByUniqueID(uint uniqueID)
        {
            lock (_syncRoot)
            {
                VMxOADictionaryRecord record = _catalogs.SelectMany(c => c.Records).FirstOrDefault(r => r.UniqueID == uniqueID);
                if (record == null)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No record with id {0}!", uniqueID);
                    return new VCResult<IMWOADictionaryRecord>();
                }

                return new VCResult<IMWOADictionaryRecord>(record, true);
            }
        }

        /// <summary>
        /// Name of the component that owns the catalog (given by component or map name).
        /// </summary>
        public IVCResult<string> GetComponentName(string catalogName)
        {
            lock (_syncRoot)
            {
                VMxOADataDictionaryCatalog catalog = FindCatalog(catalogName);
                if (catalog == null)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No catalog {0}!", catalogName);
                    return new VCResult<string>();
                }

                return new VCResult<string>(catalog.ComponentName, true);
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// Reads a value. T must be the CLR type of the entry's type, or a numeric type the value
        /// converts to without loss of range (integer to integer or to floating point, floating
        /// to floating).
        /// </summary>
        public IVCResult<T> GetValue<T>(string catalogName, string entryName)
        {
            lock (_syncRoot)
            {
                VMxOADataDictionaryCatalog catalog;
                VMxOADictionaryRecord record = FindRecord(catalogName, entryName, out catalog);
                if (record == null)
                {
                    return new VCResult<T>();
                }

                IVCResult<object> readResult = catalog.ReadValue(record);
                if (!readResult.Succeeded || !TryConvert(readResult.Value, typeof(T), out object value))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't read {0}.{1} as {2}!", catalogName, entryName, typeof(T).Name);
                    return new VCResult<T>();
                }

                return new VCResult<T>((T)value, true);
            }
        }

        /// <summary>
        /// Reads a String entry.
        /// </summary>
        public IVCResult<string> GetString(string catalogName, string entryName)
        {
            return GetValue<string>(catalogName, entryName);
        }

        /// <summary>
        /// Reads a 64-bit unsigned entry.
        /// </summary>
        public IVCResult<ulong> GetUInteger_64Bit(string catalogName, string entryName)
        {
            return GetValue<ulong>(catalogName, entryName);
        }

        /// <summary>
        /// Writes a value, converted as GetValue converts (the other way round).
        /// </summary>
        public bool SetValue<T>(string catalogName, string entryName, T value)
        {
            return WriteValue(catalogName, entryName, value, null);
        }

        /// <summary>
        /// Writes a Boolean entry.
        /// </summary>
        public bool SetBool(string componentName, string entryName, bool value)
        {
            return WriteValue(componentName, entryName, value, VMxOADataTypeEnum.Boolean);
        }

        /// <summary>
        /// Writes an UnsignedInt8 entry.
        /// </summary>
        public bool SetUInteger_8Bit(string componentName, string entryName, byte value)
        {
            return WriteValue(componentName, entryName, value, VMxOADataTypeEnum.UnsignedInt8);
        }

        /// <summary>
        /// Writes an UnsignedInt64 entry.
        /// </summary>
        public bool SetUInteger_64Bit(string componentName, string entryName, ulong value)
        {
            return WriteValue(componentName, entryName, value, VMxOADataTypeEnum.UnsignedInt64);
        }

        /// <summary>
        /// Writes an UnsignedInt64Array entry; more values than its capacity are refused.
        /// </summary>
        public bool SetUIntegerArray_64Bit(string componentName, string entryName, ulong[] value)
        {
            return WriteValue(componentName, entryName, value, VMxOADataTypeEnum.UnsignedInt64Array);
        }

        /// <summary>
        /// Writes a String entry (null is written as empty).
        /// </summary>
        public bool SetString(string componentName, string entryName, string value)
        {
            return WriteValue(componentName, entryName, value ?? string.Empty, VMxOADataTypeEnum.String);
        }

        /// <summary>
        /// Writes a StringArray entry (null elements are written as empty).
        /// </summary>
        public bool SetStringArray(string componentName, string entryName, string[] value)
        {
            return WriteValue(componentName, entryName, value?.Select(s => s ?? string.Empty).ToArray(), VMxOADataTypeEnum.StringArray);
        }

        #endregion

        /// <summary>
        /// Closes all catalogs.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                if (_disposed)
                {
                    return;
                }

                foreach (VMxOADataDictionaryCatalog catalog in _catalogs)
                {
                    catalog.Dispose();
                }
                _catalogs.Clear();
                _disposed = true;
            }
        }

        /// <summary>
        /// Writes an entry; with a required type the entry must be of exactly that type.
        /// </summary>
        private bool WriteValue(string catalogName, string entryName, object value, VMxOADataTypeEnum? requiredType)
        {
            lock (_syncRoot)
            {
                VMxOADataDictionaryCatalog catalog;
                VMxOADictionaryRecord record = FindRecord(catalogName, entryName, out catalog);
                if (record == null)
                {
                    return false;
                }

                if (requiredType.HasValue && record.DataType != requiredType.Value)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "{0}.{1} is of type {2}, not {3}!", catalogName, entryName, record.DataType, requiredType.Value);
                    return false;
                }

                if (record.Access == VMxOAAccessEnum.Read)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "{0}.{1} is read-only!", catalogName, entryName);
                    return false;
                }

                if (!TryConvert(value, VMxOADataDictionaryCatalog.ClrType(record.DataType), out object converted) || !catalog.WriteValue(record, converted))
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't write {0}.{1}!", catalogName, entryName);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The exact record of an entry in the catalog given by component or map name.
        /// </summary>
        private VMxOADictionaryRecord FindRecord(string catalogName, string entryName, out VMxOADataDictionaryCatalog catalog)
        {
            catalog = FindCatalog(catalogName);
            if (catalog == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No catalog {0}!", catalogName);
                return null;
            }

            VMxOADictionaryRecord record = catalog.Records.FirstOrDefault(r => !r.IsPattern && r.Name == entryName);
            if (record == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No entry {0} in catalog {1}!", entryName, catalogName);
            }

            return record;
        }

        private VMxOADataDictionaryCatalog FindCatalog(string name)
        {
            return _catalogs.FirstOrDefault(c => c.ComponentName == name) ?? _catalogs.FirstOrDefault(c => c.CatalogName == name);
        }

        /// <summary>
        /// Converts between the value's type and the target type: same type, integer to integer
        /// within range, integer or floating to floating point.
        /// </summary>
        private static bool TryConvert(object value, Type targetType, out object converted)
        {
            converted = null;
            if (value == null || targetType == null)
            {
                return false;
            }
            if (targetType.IsInstanceOfType(value))
            {
                converted = value;
                return true;
            }

            bool valueIsInteger = IsInteger(value.GetType());
            bool targetIsFloating = targetType == typeof(float) || targetType == typeof(double);
            bool valueIsFloating = value is float || value is double;
            if (!(valueIsInteger && (IsInteger(targetType) || targetIsFloating)) && !(valueIsFloating && targetIsFloating))
            {
                return false;
            }

            try
            {
                converted = Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        private static bool IsInteger(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        private void SendEvent(VMxEventTypeEnum eventType)
        {
            if (_eventService == null || !_eventService.SendEvent(eventType))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Wrn(), "Can't send {0}!", eventType);
            }
        }
    }
}
