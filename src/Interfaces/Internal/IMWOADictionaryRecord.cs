namespace Siemens.VirtualPlatform.Middleware.Interfaces.Internal
{
    /// <summary>
    /// One record of a data-dictionary catalog, as the middleware handles it.
    /// </summary>
    public interface IMWOADictionaryRecord : IVMxOADictionaryRecordV1
    {
    }
}
