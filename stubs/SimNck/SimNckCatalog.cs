// Stand-in for the NC kernel's shared-memory data dictionary: one catalog in a named
// memory-mapped file, in the layout that the middleware's VMxOADataDictionaryAccessService
// documents (src/OA/VMxOADataDictionaryAccessService.cs); only the scalar value types the
// NC kernel uses, and writing the one String value of the NCU's catalog.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// A catalog map: the NC kernel writes its own (header, record table, values) and reads the
    /// values of another one (the middleware's "OA_SVCC" mailbox). Not thread-safe.
    /// </summary>
    internal sealed class SimNckCatalog : IDisposable
    {
        private const uint Magic = 0x44444D56; // "VMDD"
        private const uint LayoutVersion = 1;
        private const int HeaderSize = 32;
        private const int RecordSize = 352;
        private const int NameChars = 128;
        private const int ComponentChars = 32;
        private const int StringChars = 256;

        /// <summary>Size of a String value: uint32 length, then 256 UTF-16 units.</summary>
        public const int StringSize = 4 + 2 * StringChars;

        private MemoryMappedFile _map;
        private MemoryMappedViewAccessor _view;

        private SimNckCatalog(MemoryMappedFile map, MemoryMappedViewAccessor view)
        {
            _map = map;
            _view = view;
        }

        /// <summary>
        /// Offset of the value area from the start of the map.
        /// </summary>
        public uint ValueAreaOffset => _view.ReadUInt32(16);

        /// <summary>
        /// Number of records in the table.
        /// </summary>
        public uint RecordCount => Math.Min(_view.ReadUInt32(12), _view.ReadUInt32(8));

        /// <summary>
        /// Makes (or takes over) the named map and writes an empty catalog into it: header, no
        /// records, all values zero.
        /// </summary>
        public static SimNckCatalog Create(string mapName, uint recordCapacity, uint valueAreaSize)
        {
            MemoryMappedFile map = null;
            try
            {
                long size = HeaderSize + (long)recordCapacity * RecordSize + valueAreaSize;
                map = MemoryMappedFile.CreateOrOpen(mapName, size);
                MemoryMappedViewAccessor view = map.CreateViewAccessor(0, size);
                view.WriteArray(0, new byte[size], 0, (int)size);
                view.Write(0, Magic);
                view.Write(4, LayoutVersion);
                view.Write(8, recordCapacity);
                view.Write(12, 0u);
                view.Write(16, (uint)(HeaderSize + recordCapacity * RecordSize));
                view.Write(20, valueAreaSize);
                view.Write(24, valueAreaSize);
                return new SimNckCatalog(map, view);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't create catalog {0}: {1}", mapName, e.Message);
                map?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Opens a catalog that someone else has written; null when there is none of that name or
        /// its header is not valid.
        /// </summary>
        public static SimNckCatalog OpenExisting(string mapName)
        {
            MemoryMappedFile map = null;
            try
            {
                map = MemoryMappedFile.OpenExisting(mapName);
                MemoryMappedViewAccessor view = map.CreateViewAccessor();
                if (view.Capacity < HeaderSize || view.ReadUInt32(0) != Magic || view.ReadUInt32(4) != LayoutVersion ||
                    HeaderSize + (long)view.ReadUInt32(8) * RecordSize > view.Capacity)
                {
                    SLBTracer.Text(BTraceLevel.Err, "simNCK: catalog {0} has no valid header!", mapName);
                    view.Dispose();
                    map.Dispose();
                    return null;
                }
                return new SimNckCatalog(map, view);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't open catalog {0}: {1}", mapName, e.Message);
                map?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Appends a complete record and only then raises the record count, so that readers
        /// never see half a record.
        /// </summary>
        /// <returns>False when the table is full or the name does not fit.</returns>
        public bool AddRecord(SimNckRecord record, string ownerComponent)
        {
            uint index = _view.ReadUInt32(12);
            if (index >= _view.ReadUInt32(8) || record.Name.Length > NameChars || ownerComponent.Length > ComponentChars)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: record {0} can't be added!", record.Name);
                return false;
            }

            long position = HeaderSize + (long)index * RecordSize;
            WriteText(position, record.Name, NameChars);
            _view.Write(position + 256, record.UniqueId);
            _view.Write(position + 260, (int)record.DataType);
            _view.Write(position + 264, (int)record.Access);
            _view.Write(position + 268, (int)VMxOAVisibilityEnum.Public);
            _view.Write(position + 272, 1u);
            _view.Write(position + 276, record.Offset);
            _view.Write(position + 280, 0);
            WriteText(position + 284, ownerComponent, ComponentChars);
            _view.Write(position + 348, 0u);
            _view.Write(12, index + 1);
            return true;
        }

        /// <summary>
        /// Looks a record up by name in the table.
        /// </summary>
        public bool TryFindRecord(string name, out SimNckRecord record)
        {
            uint count = RecordCount;
            for (uint index = 0; index < count; index++)
            {
                long position = HeaderSize + (long)index * RecordSize;
                if (ReadText(position, NameChars) == name)
                {
                    record = new SimNckRecord(name, _view.ReadUInt32(position + 256), (VMxOADataTypeEnum)_view.ReadInt32(position + 260),
                                              (VMxOAAccessEnum)_view.ReadInt32(position + 264), _view.ReadUInt32(position + 276));
                    return true;
                }
            }

            record = null;
            return false;
        }

        /// <summary>
        /// Reads a scalar value (the CLR type of its data type); null for a type that is not a
        /// scalar number or a value outside the map.
        /// </summary>
        public object ReadValue(VMxOADataTypeEnum dataType, long offset)
        {
            int size = SimNckNumericWord.SizeOf(dataType);
            if (size <= 0 || offset < 0 || offset + size > _view.Capacity)
            {
                return null;
            }

            switch (dataType)
            {
                case VMxOADataTypeEnum.Boolean: return _view.ReadByte(offset) != 0;
                case VMxOADataTypeEnum.SignedInt8: return _view.ReadSByte(offset);
                case VMxOADataTypeEnum.UnsignedInt8: return _view.ReadByte(offset);
                case VMxOADataTypeEnum.SignedInt16: return _view.ReadInt16(offset);
                case VMxOADataTypeEnum.UnsignedInt16: return _view.ReadUInt16(offset);
                case VMxOADataTypeEnum.SignedInt32: return _view.ReadInt32(offset);
                case VMxOADataTypeEnum.UnsignedInt32: return _view.ReadUInt32(offset);
                case VMxOADataTypeEnum.SignedInt64: return _view.ReadInt64(offset);
                case VMxOADataTypeEnum.UnsignedInt64: return _view.ReadUInt64(offset);
                case VMxOADataTypeEnum.Float: return _view.ReadSingle(offset);
                default: return _view.ReadDouble(offset);
            }
        }

        /// <summary>
        /// Writes a scalar value, which must have the CLR type of its data type.
        /// </summary>
        public bool WriteValue(VMxOADataTypeEnum dataType, long offset, object value)
        {
            int size = SimNckNumericWord.SizeOf(dataType);
            if (size <= 0 || offset < 0 || offset + size > _view.Capacity || value == null || value.GetType() != SimNckNumericWord.ClrType(dataType))
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't write a {0} value at {1}!", dataType, offset);
                return false;
            }

            switch (dataType)
            {
                case VMxOADataTypeEnum.Boolean: _view.Write(offset, (byte)((bool)value ? 1 : 0)); break;
                case VMxOADataTypeEnum.SignedInt8: _view.Write(offset, (sbyte)value); break;
                case VMxOADataTypeEnum.UnsignedInt8: _view.Write(offset, (byte)value); break;
                case VMxOADataTypeEnum.SignedInt16: _view.Write(offset, (short)value); break;
                case VMxOADataTypeEnum.UnsignedInt16: _view.Write(offset, (ushort)value); break;
                case VMxOADataTypeEnum.SignedInt32: _view.Write(offset, (int)value); break;
                case VMxOADataTypeEnum.UnsignedInt32: _view.Write(offset, (uint)value); break;
                case VMxOADataTypeEnum.SignedInt64: _view.Write(offset, (long)value); break;
                case VMxOADataTypeEnum.UnsignedInt64: _view.Write(offset, (ulong)value); break;
                case VMxOADataTypeEnum.Float: _view.Write(offset, (float)value); break;
                default: _view.Write(offset, (double)value); break;
            }

            return true;
        }

        /// <summary>
        /// Writes a String value (at most 256 characters).
        /// </summary>
        public bool WriteString(long offset, string text)
        {
            if (text.Length > StringChars || offset < 0 || offset + StringSize > _view.Capacity)
            {
                SLBTracer.Text(BTraceLevel.Err, "simNCK: can't write the string {0} at {1}!", text, offset);
                return false;
            }

            _view.Write(offset, (uint)text.Length);
            WriteText(offset + 4, text, StringChars);
            return true;
        }

        /// <summary>
        /// Closes the map.
        /// </summary>
        public void Dispose()
        {
            _view?.Dispose();
            _view = null;
            _map?.Dispose();
            _map = null;
        }

        private string ReadText(long position, int maxChars)
        {
            var bytes = new byte[maxChars * 2];
            _view.ReadArray(position, bytes, 0, bytes.Length);
            string text = Encoding.Unicode.GetString(bytes);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        private void WriteText(long position, string text, int maxChars)
        {
            var bytes = new byte[maxChars * 2];
            Encoding.Unicode.GetBytes(text, 0, Math.Min(text.Length, maxChars), bytes, 0);
            _view.WriteArray(position, bytes, 0, bytes.Length);
        }
    }
}
