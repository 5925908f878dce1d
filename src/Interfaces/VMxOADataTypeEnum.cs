namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Value type of an OA data dictionary entry; stored as int32 in the catalog record table.
    /// </summary>
    public enum VMxOADataTypeEnum
    {
        Unknown = 0,
        Boolean = 1,
        SignedInt8 = 2,
        UnsignedInt8 = 3,
        SignedInt16 = 4,
        UnsignedInt16 = 5,
        SignedInt32 = 6,
        UnsignedInt32 = 7,
        SignedInt64 = 8,
        UnsignedInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        StringArray = 13,
        UnsignedInt64Array = 14,
    }
}
