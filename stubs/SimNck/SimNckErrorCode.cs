// Stand-in for the NC kernel's error codes, reported in its catalog entry LastError (the
// middleware knows 4, the unknown symbol).
namespace Siemens.VirtualPlatform.SimNck
{
    /// <summary>
    /// Value of the entry LastError after a perform command; LastErrorData holds the position
    /// (from 1) of the failing command in the command list.
    /// </summary>
    internal enum SimNckErrorCode : sbyte
    {
        None = 0,
        UnknownCommand = 1,
        InvalidParameter = 2,
        ReadOnly = 3,
        UnknownSymbol = 4,
        ValueDoesNotFit = 5,
        CatalogFull = 6,
        NoMailbox = 7,
        FileError = 8,
        NotReady = 9,
    }
}
