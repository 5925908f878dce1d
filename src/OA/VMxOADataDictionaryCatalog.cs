/*
 * Keeps one catalog of data-dictionary records in a named memory-mapped file and converts records
 * and values between the map and CLR objects. The map holds a 32-byte header (magic, layout
 * version, record capacity, record count, start, size and used bytes of the value area), then
 * fixed 352-byte record slots, then the value area that record offsets point into. CreateDynamic
 * or Open builds an instance. Refresh, run by Records and AddRecord, appends to the cached list
 * any slots that the header count shows beyond it, so the cache only grows until Reset clears it.
 * Value access goes by the record's data type through ClrType, ValueSize and the element helpers.
 * Every access first checks with ValueFits that the value lies inside the view, which Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware.OA
{
    /// <summary>
    /// One catalog in a named memory-mapped file, in the layout that the header of
    /// <see cref="VMxOADataDictionaryAccessService"/> describes: reads its record table (again
    /// whenever the owner has added records), reads and writes values, and adds records to a
    /// dynamic catalog. Not thread-safe; the service locks around it.
    /// </summary>
    internal class VMxOADataDictionaryCatalog : IDisposable
    {
        /// <summary>
        /// Checked as the first uint32 of the header by Open and written there by Reset.
        /// </summary>
        private const uint Magic = 0x44444D56; // "VMDD"
        private const uint LayoutVersion = 1;
        private const int HeaderSize = 32;
        /// <summary>
        /// One record slot holds a 128-character UTF-16 name (256 bytes), seven 4-byte fields from
        /// 256 to 283, and a 32-character component name from 284 to 347; the last four bytes are
        /// not used.
        /// </summary>
        private const int RecordSize = 352;
        private const int NameChars = 128;
        private const int ComponentChars = 32;
        private const int StringChars = 256;
        /// <summary>
        /// A string value is a uint32 character count followed by room for 256 UTF-16 characters: 4
        /// + 512 = 516 bytes.
        /// </summary>
        private const int StringSlotSize = 4 + 2 * StringChars;
        /// <summary>
        /// An array value starts with its uint32 element count, and its elements begin 8 bytes
        /// after the value offset, so bytes 4 to 7 stay unused.
        /// </summary>
        private const int ArrayHeaderSize = 8;
        /// <summary>
        /// The value area starts at 32 + capacity * 352, a multiple of 8, and AddRecord rounds
        /// every reservation up to this, so every value offset is a multiple of 8 too.
        /// </summary>
        private const uint ValueAlignment = 8;

        /// <summary>
        /// Kept in slot order: a record's index in this list is its slot index, which AddRecord and
        /// Refresh rely on.
        /// </summary>
        private readonly List<VMxOADictionaryRecord> _records = new List<VMxOADictionaryRecord>();
        /// <summary>
        /// Added to the slot index to form a record's UniqueID in AddRecord; it is 0 for an opened
        /// catalog.
        /// </summary>
        private readonly uint _uniqueIdBase;
        private MemoryMappedFile _map;
        private MemoryMappedViewAccessor _view;

        private VMxOADataDictionaryCatalog(string componentName, string catalogName, bool isDynamic, uint uniqueIdBase,
                                           MemoryMappedFile map, MemoryMappedViewAccessor view)
        {
            ComponentName = componentName;
            CatalogName = catalogName;
            IsDynamic = isDynamic;
            _uniqueIdBase = uniqueIdBase;
            _map = map;
            _view = view;
        }

        /// <summary>
        /// Component the catalog belongs to (the name callers address it by).
        /// </summary>
        public string ComponentName { get; private set; }

        /// <summary>
        /// Name of the memory-mapped file.
        /// </summary>
        public string CatalogName { get; private set; }

        /// <summary>
        /// True for a catalog the middleware made and fills itself.
        /// </summary>
        public bool IsDynamic { get; private set; }

        /// <summary>
        /// The records, read again when the owner has added some.
        /// </summary>
        public IList<VMxOADictionaryRecord> Records
        {
            get
            {
                // Read again on every access so that records appended to the map show up; the same
                // list instance is returned each time and grows in place.
                Refresh();
                return _records;
            }
        }

        /// <summary>
        /// Creates (or takes over and empties) the named map of a dynamic catalog.
        /// </summary>
        public static IVCResult<VMxOADataDictionaryCatalog> CreateDynamic(string componentName, string catalogName, uint uniqueIdBase,
                                                                          uint recordCapacity, uint valueAreaSize)
        {
            MemoryMappedFile map = null;
            try
            {
                // Header, record table and value area lie back to back: 100 records and a
                // 4096-byte value area give 32 + 35200 + 4096 = 39328 bytes.
                map = MemoryMappedFile.CreateOrOpen(catalogName, HeaderSize + (long)recordCapacity * RecordSize + valueAreaSize);
                var catalog = new VMxOADataDictionaryCatalog(componentName, catalogName, true, uniqueIdBase, map, map.CreateViewAccessor());
                // Reset runs even for a fresh map, because CreateOrOpen can also hand back an
                // existing map that still holds old content.
                catalog.Reset(recordCapacity, valueAreaSize);
                return new VCResult<VMxOADataDictionaryCatalog>(catalog, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't create catalog {0}: {1}", catalogName, e.Message);
                // map is still null when CreateOrOpen itself threw; if a later step fails, the
                // half-built map is released here.
                map?.Dispose();
                return new VCResult<VMxOADataDictionaryCatalog>();
            }
        }

        /// <summary>
        /// Opens the named map that a component has written.
        /// </summary>
        public static IVCResult<VMxOADataDictionaryCatalog> Open(string componentName, string catalogName)
        {
            MemoryMappedFile map = null;
            try
            {
                map = OpenMap(catalogName);
                MemoryMappedViewAccessor view = map.CreateViewAccessor();
                // Refuses a view that is too short for the header, has another magic or layout
                // version, or cannot hold its declared record table; a capacity of 100 needs at
                // least 32 + 100 * 352 = 35232 bytes. The record count and value offsets are not
                // checked here: Refresh clamps the count, and ValueFits checks offsets on each
                // access.
                if (view.Capacity < HeaderSize || view.ReadUInt32(0) != Magic || view.ReadUInt32(4) != LayoutVersion ||
                    HeaderSize + (long)view.ReadUInt32(8) * RecordSize > view.Capacity)
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog {0} has no valid header!", catalogName);
                    view.Dispose();
                    map.Dispose();
                    return new VCResult<VMxOADataDictionaryCatalog>();
                }

                // An opened catalog is never dynamic, and its UniqueID base of 0 matters only to
                // AddRecord.
                return new VCResult<VMxOADataDictionaryCatalog>(new VMxOADataDictionaryCatalog(componentName, catalogName, false, 0, map, view), true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't open catalog {0}: {1}", catalogName, e.Message);
                map?.Dispose();
                return new VCResult<VMxOADataDictionaryCatalog>();
            }
        }

        /// <summary>
        /// The named map; under Mono, whose named maps stay inside the process, a native component's
        /// catalog is the shared-memory file of that name.
        /// </summary>
        private static MemoryMappedFile OpenMap(string catalogName)
        {
            try
            {
                return MemoryMappedFile.OpenExisting(catalogName);
            }
            catch (FileNotFoundException) when (File.Exists(Path.Combine("/dev/shm", catalogName)))
            {
                return MemoryMappedFile.CreateFromFile(Path.Combine("/dev/shm", catalogName), FileMode.Open);
            }
        }

        /// <summary>
        /// Empties a dynamic catalog: no records, all values zero.
        /// </summary>
        public void Reset(uint recordCapacity, uint valueAreaSize)
        {
            // Zeroes the whole view in 4096-byte chunks with a shortened last chunk: a 10000-byte
            // view takes 4096, 4096 and 1808 bytes.
            var zeros = new byte[4096];
            for (long position = 0; position < _view.Capacity; position += zeros.Length)
            {
                _view.WriteArray(position, zeros, 0, (int)Math.Min(zeros.Length, _view.Capacity - position));
            }

            _view.Write(0, Magic);
            _view.Write(4, LayoutVersion);
            // Fields at 8, 12, 16, 20 and 24 hold the record capacity, the record count, the
            // absolute start of the value area right after the record table, the value area size
            // and the value bytes used.
            _view.Write(8, recordCapacity);
            _view.Write(12, 0u);
            _view.Write(16, (uint)(HeaderSize + recordCapacity * RecordSize));
            _view.Write(20, valueAreaSize);
            _view.Write(24, 0u);
            // The cache is emptied as well, so Refresh does not keep records that are no longer in
            // the map.
            _records.Clear();
        }

        /// <summary>
        /// Appends a record and reserves room for its value (dynamic catalogs only).
        /// </summary>
        public IVCResult<VMxOADictionaryRecord> AddRecord(string name, VMxOAVisibilityEnum visibility, VMxOAAccessEnum access,
                                                          VMxOADataTypeEnum dataType, uint capacity, MWOASourceEnum source)
        {
            // Brings the cache up to the header count first, so the new record takes the next free
            // slot.
            Refresh();
            uint recordCapacity = _view.ReadUInt32(8);
            uint index = (uint)_records.Count;
            int valueSize = ValueSize(dataType, capacity);
            // The names must fit their fixed fields, because WriteText would silently cut them. A
            // type with no size (valueSize -1) has no value layout.
            if (name.Length > NameChars || ComponentName.Length > ComponentChars || valueSize < 0)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Entry {0} of type {1} can't be stored!", name, dataType);
                return new VCResult<VMxOADictionaryRecord>();
            }

            uint valueUsed = _view.ReadUInt32(24);
            // The value offset is absolute within the map: the value area start plus the bytes
            // already reserved.
            uint offset = _view.ReadUInt32(16) + valueUsed;
            // Rounds up to ValueAlignment: a Boolean (1 byte) reserves 8 bytes and a String (516
            // bytes) reserves 520.
            uint newUsed = valueUsed + ((uint)valueSize + ValueAlignment - 1) / ValueAlignment * ValueAlignment;
            // Fails when every slot is taken or when the aligned value would pass the value area
            // size in field 20; nothing has been written to the map at this point.
            if (index >= recordCapacity || newUsed > _view.ReadUInt32(20))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Catalog {0} is full!", CatalogName);
                return new VCResult<VMxOADictionaryRecord>();
            }

            // UniqueID is the base plus the slot index: with base 1000, the third record (index 2)
            // gets 1002.
            var record = new VMxOADictionaryRecord(name, _uniqueIdBase + index, dataType, access, visibility, capacity, offset,
                                                   source, ComponentName, CatalogName);
            long position = HeaderSize + (long)index * RecordSize;
            WriteText(position, record.Name, NameChars);
            _view.Write(position + 256, record.UniqueID);
            _view.Write(position + 260, (int)record.DataType);
            _view.Write(position + 264, (int)record.Access);
            _view.Write(position + 268, (int)record.Visibility);
            _view.Write(position + 272, record.Capacity);
            _view.Write(position + 276, record.Offset);
            _view.Write(position + 280, (int)record.Source);
            WriteText(position + 284, record.ComponentNameThisRecordBelongsTo, ComponentChars);
            // The used bytes and then the record count are updated only after the slot's fields
            // are written. A reader that goes by the count, as Refresh does, therefore finds the
            // slot already filled.
            _view.Write(24, newUsed);
            _view.Write(12, index + 1);
            _records.Add(record);
            return new VCResult<VMxOADictionaryRecord>(record, true);
        }

        /// <summary>
        /// Reads the value of a record: the CLR value of its type (an array for array types).
        /// </summary>
        public IVCResult<object> ReadValue(VMxOADictionaryRecord record)
        {
            // ValueFits logs and refuses a record whose type has no size or whose value would pass
            // the end of the view.
            if (!ValueFits(record))
            {
                return new VCResult<object>();
            }

            if (!IsArray(record.DataType))
            {
                return new VCResult<object>(ReadElement(record.DataType, record.Offset), true);
            }

            VMxOADataTypeEnum elementType = ElementType(record.DataType);
            // The stored count is capped at the capacity so reading never leaves the reserved
            // slot: with capacity 10 and a stored count of 50, ten elements are read.
            uint count = Math.Min(_view.ReadUInt32(record.Offset), record.Capacity);
            // Gives a typed array (ulong[] or string[]) matching ClrType of the record's type, so
            // it can go back to WriteValue unchanged.
            Array values = Array.CreateInstance(ClrType(elementType), (int)count);
            for (int i = 0; i < count; i++)
            {
                values.SetValue(ReadElement(elementType, record.Offset + ArrayHeaderSize + (long)i * ElementSize(elementType)), i);
            }

            return new VCResult<object>(values, true);
        }

        /// <summary>
        /// Writes the value of a record; the value must have the CLR type of the record's type.
        /// An array longer than the capacity or a string longer than 256 characters is refused.
        /// </summary>
        public bool WriteValue(VMxOADictionaryRecord record, object value)
        {
            // The exact type comparison refuses even convertible values, such as an int for a
            // SignedInt64 record. It is also what lets the unboxing casts in WriteElement succeed.
            if (!ValueFits(record) || value == null || value.GetType() != ClrType(record.DataType))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't write entry {0}!", record.Name);
                return false;
            }

            if (!IsArray(record.DataType))
            {
                return WriteElement(record.DataType, record.Offset, value);
            }

            var values = (Array)value;
            VMxOADataTypeEnum elementType = ElementType(record.DataType);
            // An array shorter than the capacity is accepted; the slots after it keep their old
            // bytes but lie outside the stored count.
            if (values.Length > record.Capacity)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Entry {0} holds at most {1} elements!", record.Name, record.Capacity);
                return false;
            }

            for (int i = 0; i < values.Length; i++)
            {
                // A failing element, such as a string over 256 characters, stops the loop: earlier
                // elements are already overwritten while the stored count stays unchanged.
                if (!WriteElement(elementType, record.Offset + ArrayHeaderSize + (long)i * ElementSize(elementType), values.GetValue(i)))
                {
                    return false;
                }
            }

            // The count is written after the elements, so it never covers elements that are not
            // yet stored.
            _view.Write(record.Offset, (uint)values.Length);
            return true;
        }

        /// <summary>
        /// The CLR type of a value of the given type, or null for a type a catalog can't hold.
        /// </summary>
        public static Type ClrType(VMxOADataTypeEnum dataType)
        {
            // Array types map through their element type: StringArray to string[] and
            // UnsignedInt64Array to ulong[].
            if (IsArray(dataType))
            {
                return ClrType(ElementType(dataType))?.MakeArrayType();
            }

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
                case VMxOADataTypeEnum.String: return typeof(string);
                // null makes ElementSize and ValueSize return -1, which AddRecord and ValueFits
                // refuse.
                default: return null;
            }
        }

        /// <summary>
        /// Closes the map.
        /// </summary>
        public void Dispose()
        {
            _view?.Dispose();
            // The fields are set to null so that a second Dispose does nothing, and so that
            // Refresh and ValueFits then treat the catalog as closed.
            _view = null;
            _map?.Dispose();
            _map = null;
        }

        private static bool IsArray(VMxOADataTypeEnum dataType)
        {
            // Only these two types are stored as arrays; every other type is a single element.
            return dataType == VMxOADataTypeEnum.UnsignedInt64Array || dataType == VMxOADataTypeEnum.StringArray;
        }

        private static VMxOADataTypeEnum ElementType(VMxOADataTypeEnum arrayType)
        {
            // Any type other than StringArray gives UnsignedInt64, so only types that IsArray
            // accepted are passed in.
            return arrayType == VMxOADataTypeEnum.StringArray ? VMxOADataTypeEnum.String : VMxOADataTypeEnum.UnsignedInt64;
        }

        private static int ElementSize(VMxOADataTypeEnum dataType)
        {
            Type type = ClrType(dataType);
            if (type == typeof(string))
            {
                return StringSlotSize;
            }
            if (type == typeof(bool))
            {
                // A Boolean takes one byte here, unlike Marshal.SizeOf(bool), which gives 4 for
                // the marshaled BOOL.
                return 1;
            }

            // For the other primitive types Marshal.SizeOf gives their natural size, for example 8
            // for double.
            return type == null ? -1 : System.Runtime.InteropServices.Marshal.SizeOf(type);
        }

        /// <summary>
        /// Bytes the value of a record takes, or -1 for a type a catalog can't hold.
        /// </summary>
        private static int ValueSize(VMxOADataTypeEnum dataType, uint capacity)
        {
            if (!IsArray(dataType))
            {
                return ElementSize(dataType);
            }

            int elementSize = ElementSize(ElementType(dataType));
            // Computed in long so that a huge capacity can't overflow: UnsignedInt64Array with
            // capacity 10 takes 8 + 10 * 8 = 88 bytes, and StringArray with capacity 3 takes 8 + 3
            // * 516 = 1556.
            long size = ArrayHeaderSize + (long)capacity * elementSize;
            return elementSize < 0 || size > int.MaxValue ? -1 : (int)size;
        }

        private bool ValueFits(VMxOADataTypeEnum dataType, uint capacity, uint offset)
        {
            int size = ValueSize(dataType, capacity);
            // The sum is computed in long, so an offset near the top of the uint range can't wrap
            // around and pass the check.
            return _view != null && size >= 0 && offset + (long)size <= _view.Capacity;
        }

        private bool ValueFits(VMxOADictionaryRecord record)
        {
            if (!ValueFits(record.DataType, record.Capacity, record.Offset))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Entry {0} of catalog {1} has no valid value!", record.Name, CatalogName);
                return false;
            }

            return true;
        }

        private object ReadElement(VMxOADataTypeEnum dataType, long position)
        {
            switch (dataType)
            {
                case VMxOADataTypeEnum.Boolean: return _view.ReadByte(position) != 0;
                case VMxOADataTypeEnum.SignedInt8: return _view.ReadSByte(position);
                case VMxOADataTypeEnum.UnsignedInt8: return _view.ReadByte(position);
                case VMxOADataTypeEnum.SignedInt16: return _view.ReadInt16(position);
                case VMxOADataTypeEnum.UnsignedInt16: return _view.ReadUInt16(position);
                case VMxOADataTypeEnum.SignedInt32: return _view.ReadInt32(position);
                case VMxOADataTypeEnum.UnsignedInt32: return _view.ReadUInt32(position);
                case VMxOADataTypeEnum.SignedInt64: return _view.ReadInt64(position);
                case VMxOADataTypeEnum.UnsignedInt64: return _view.ReadUInt64(position);
                case VMxOADataTypeEnum.Float: return _view.ReadSingle(position);
                case VMxOADataTypeEnum.Double: return _view.ReadDouble(position);
                default:
                    // The default branch is the String case; the stored length is capped at 256 so
                    // the read stays inside the 516-byte slot.
                    uint length = Math.Min(_view.ReadUInt32(position), StringChars);
                    var bytes = new byte[length * 2];
                    _view.ReadArray(position + 4, bytes, 0, bytes.Length);
                    // Encoding.Unicode is UTF-16 little endian, the same encoding WriteText uses.
                    return Encoding.Unicode.GetString(bytes);
            }
        }

        private bool WriteElement(VMxOADataTypeEnum dataType, long position, object value)
        {
            switch (dataType)
            {
                case VMxOADataTypeEnum.Boolean: _view.Write(position, (byte)((bool)value ? 1 : 0)); break;
                case VMxOADataTypeEnum.SignedInt8: _view.Write(position, (sbyte)value); break;
                case VMxOADataTypeEnum.UnsignedInt8: _view.Write(position, (byte)value); break;
                case VMxOADataTypeEnum.SignedInt16: _view.Write(position, (short)value); break;
                case VMxOADataTypeEnum.UnsignedInt16: _view.Write(position, (ushort)value); break;
                case VMxOADataTypeEnum.SignedInt32: _view.Write(position, (int)value); break;
                case VMxOADataTypeEnum.UnsignedInt32: _view.Write(position, (uint)value); break;
                case VMxOADataTypeEnum.SignedInt64: _view.Write(position, (long)value); break;
                case VMxOADataTypeEnum.UnsignedInt64: _view.Write(position, (ulong)value); break;
                case VMxOADataTypeEnum.Float: _view.Write(position, (float)value); break;
                case VMxOADataTypeEnum.Double: _view.Write(position, (double)value); break;
                default:
                    // A null element of a string array is stored as an empty string.
                    string text = (string)value ?? string.Empty;
                    if (text.Length > StringChars)
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "String of {0} characters is longer than {1}!", text.Length, StringChars);
                        return false;
                    }
                    // The text is written before its length, and WriteText zero-fills the unused
                    // rest of the slot.
                    WriteText(position + 4, text, StringChars);
                    _view.Write(position, (uint)text.Length);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Reads the records that were added since the last call.
        /// </summary>
        private void Refresh()
        {
            if (_view == null)
            {
                return;
            }

            // The count is capped at the record capacity, so a damaged count can't send the loop
            // past the record table.
            uint count = Math.Min(_view.ReadUInt32(12), _view.ReadUInt32(8));
            // Starts at the cached count, so a slot is read only once and later changes to it are
            // not seen.
            for (int index = _records.Count; index < count; index++)
            {
                long position = HeaderSize + (long)index * RecordSize;
                _records.Add(new VMxOADictionaryRecord(ReadText(position, NameChars),
                                                       _view.ReadUInt32(position + 256),
                                                       (VMxOADataTypeEnum)_view.ReadInt32(position + 260),
                                                       (VMxOAAccessEnum)_view.ReadInt32(position + 264),
                                                       (VMxOAVisibilityEnum)_view.ReadInt32(position + 268),
                                                       _view.ReadUInt32(position + 272),
                                                       _view.ReadUInt32(position + 276),
                                                       (MWOASourceEnum)_view.ReadInt32(position + 280),
                                                       ReadText(position + 284, ComponentChars),
                                                       CatalogName));
            }
        }

        private string ReadText(long position, int maxChars)
        {
            var bytes = new byte[maxChars * 2];
            _view.ReadArray(position, bytes, 0, bytes.Length);
            string text = Encoding.Unicode.GetString(bytes);
            // A text that fills every character of its field has no terminating NUL and is
            // returned whole.
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        private void WriteText(long position, string text, int maxChars)
        {
            var bytes = new byte[maxChars * 2];
            // Text longer than the field is cut to maxChars; the buffer starts zeroed, so the rest
            // of the field is cleared.
            Encoding.Unicode.GetBytes(text, 0, Math.Min(text.Length, maxChars), bytes, 0);
            _view.WriteArray(position, bytes, 0, bytes.Length);
        }
    }
}
