// Stand-in for a record of the NC kernel's data dictionary: what the NC kernel knows of one
// entry of a catalog (see SimNckCatalog).
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// One scalar entry of a catalog: name, unique id, type, access and the offset of its value
    /// from the start of the map.
    /// </summary>
    internal sealed class SimNckRecord
    {
        public SimNckRecord(string name, uint uniqueId, VMxOADataTypeEnum dataType, VMxOAAccessEnum access, uint offset)
        {
            Name = name;
            UniqueId = uniqueId;
            DataType = dataType;
            Access = access;
            Offset = offset;
        }

        public string Name { get; private set; }

        public uint UniqueId { get; private set; }

        public VMxOADataTypeEnum DataType { get; private set; }

        public VMxOAAccessEnum Access { get; private set; }

        public uint Offset { get; private set; }
    }
}
