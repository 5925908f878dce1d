namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// One record of a data-dictionary catalog, as an OA client learns it through
    /// IVMxOACommandServiceV1.GetDictionaryIdCommand (and as VC_OA_GETDICTIONARYID answers it:
    /// id, shared memory name, offset, type, access, source, entry name).
    /// </summary>
    public interface IVMxOADictionaryRecordV1
    {
        /// <summary>
        /// Entry name (access path) of the record.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Id of the record, unique over all catalogs.
        /// </summary>
        uint UniqueID { get; }

        /// <summary>
        /// Name of the shared memory (catalog) that holds the value.
        /// </summary>
        string SharedMemoryName { get; }

        /// <summary>
        /// Offset of the value inside the shared memory.
        /// </summary>
        uint Offset { get; }

        /// <summary>
        /// Data type of the value.
        /// </summary>
        VMxOADataTypeEnum DataType { get; }

        /// <summary>
        /// Allowed access to the value.
        /// </summary>
        VMxOAAccessEnum Access { get; }

        /// <summary>
        /// Visibility of the record to OA clients.
        /// </summary>
        VMxOAVisibilityEnum Visibility { get; }

        /// <summary>
        /// Where the value comes from; a LINK record holds the unique id of its target.
        /// </summary>
        MWOASourceEnum Source { get; }

        /// <summary>
        /// Name of the component that owns the record.
        /// </summary>
        string ComponentNameThisRecordBelongsTo { get; }
    }
}
