// Stand-in for the utilities library's IVCCFStorageHelper: a storage (folder) in a compound file.
namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A storage in a compound file, holding storages and streams by name.
    /// </summary>
    public interface IVCCFStorageHelper
    {
        /// <summary>
        /// An existing storage inside this one.
        /// </summary>
        /// <returns>The storage; a failure when there is none of that name.</returns>
        IVCResult<IVCCFStorageHelper> GetStorage(string name);

        /// <summary>
        /// A storage inside this one to change, created when missing.
        /// </summary>
        /// <returns>The storage; a failure when the file is open read-only.</returns>
        IVCResult<IVCCFStorageHelper> OpenOrCreateStorageForWriting(string name);

        /// <summary>
        /// An existing stream in this storage.
        /// </summary>
        /// <returns>The stream; a failure when there is none of that name.</returns>
        IVCResult<IVCCFStreamHelper> GetStream(string name);

        /// <summary>
        /// Creates an empty stream in this storage.
        /// </summary>
        /// <returns>The stream; a failure when it exists already or the file is open read-only.</returns>
        IVCResult<IVCCFStreamHelper> AddStream(string name);
    }
}
