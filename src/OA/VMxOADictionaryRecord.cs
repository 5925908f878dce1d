using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware.OA
{
    /// <summary>
    /// One record of a data-dictionary catalog as VMxOADataDictionaryAccessService reads it from
    /// the catalog's record table (layout described there).
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxOADictionaryRecord")]
    public class VMxOADictionaryRecord : IMWOADictionaryRecord
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOADictionaryRecord"/> class.
        /// </summary>
        public VMxOADictionaryRecord(string name, uint uniqueID, VMxOADataTypeEnum dataType, VMxOAAccessEnum access,
                                     VMxOAVisibilityEnum visibility, uint capacity, uint offset, MWOASourceEnum source,
                                     string componentName, string sharedMemoryName)
        {
            Name = name;
            UniqueID = uniqueID;
            DataType = dataType;
            Access = access;
            Visibility = visibility;
            Capacity = capacity;
            Offset = offset;
            Source = source;
            ComponentNameThisRecordBelongsTo = componentName;
            SharedMemoryName = sharedMemoryName;
        }

        /// <summary>
        /// Entry name (access path); a name starting with '^' makes this a pattern record.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Id of the record, unique over all catalogs.
        /// </summary>
        [DataMember]
        public uint UniqueID { get; private set; }

        /// <summary>
        /// Name of the memory-mapped catalog that holds the value.
        /// </summary>
        [DataMember]
        public string SharedMemoryName { get; private set; }

        /// <summary>
        /// Byte offset of the value from the start of the catalog.
        /// </summary>
        [DataMember]
        public uint Offset { get; private set; }

        /// <summary>
        /// Data type of the value.
        /// </summary>
        public VMxOADataTypeEnum DataType { get; private set; }

        /// <summary>
        /// Allowed access to the value.
        /// </summary>
        public VMxOAAccessEnum Access { get; private set; }

        /// <summary>
        /// Visibility of the record to OA clients.
        /// </summary>
        public VMxOAVisibilityEnum Visibility { get; private set; }

        /// <summary>
        /// Where the value comes from.
        /// </summary>
        public MWOASourceEnum Source { get; private set; }

        /// <summary>
        /// Name of the component that owns the record.
        /// </summary>
        [DataMember]
        public string ComponentNameThisRecordBelongsTo { get; private set; }

        /// <summary>
        /// Number of elements the value holds (1 for a scalar).
        /// </summary>
        [DataMember]
        public uint Capacity { get; private set; }

        // The enums travel as numbers: a catalog may hold values the enums do not name (source 0,
        // hidden visibilities), which DataContractSerializer refuses to write as enum members.
        [DataMember(Name = "DataType")]
        private int DataTypeValue { get { return (int)DataType; } set { DataType = (VMxOADataTypeEnum)value; } }

        [DataMember(Name = "Access")]
        private int AccessValue { get { return (int)Access; } set { Access = (VMxOAAccessEnum)value; } }

        [DataMember(Name = "Visibility")]
        private int VisibilityValue { get { return (int)Visibility; } set { Visibility = (VMxOAVisibilityEnum)value; } }

        [DataMember(Name = "Source")]
        private int SourceValue { get { return (int)Source; } set { Source = (MWOASourceEnum)value; } }

        /// <summary>
        /// True for a pattern record: its name, after the leading '^', is a regular expression.
        /// </summary>
        public bool IsPattern
        {
            get { return Name != null && Name.StartsWith("^", System.StringComparison.Ordinal); }
        }
    }
}
