namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// HRESULTs of ole32's StgIsStorageFile.
    /// </summary>
    public enum EnumVMxNativeStorageResultHresult
    {
        /// <summary>The file is a compound (structured storage) file.</summary>
        S_OK = 0,
        /// <summary>The file exists but is no compound file.</summary>
        S_FALSE = 1,
    }
}
