namespace Siemens.VirtualPlatform.Middleware.Interfaces
{
    /// <summary>
    /// Source of an OA data dictionary record; stored as int32 in the catalog record table. 0 is
    /// an entry that the owning component wrote itself.
    /// </summary>
    public enum MWOASourceEnum
    {
        /// <summary>The record holds the unique id of the record it stands for.</summary>
        MWOASourceEnum_LINK = 1,
        /// <summary>The middleware added the record to one of its dynamic catalogs.</summary>
        MWOASourceEnum_MIDDLEWARE = 2,
    }
}
