// Stand-in for the utilities library's IVCCompoundFileHelper: access to one compound file
// (structured storage, e.g. a .vcp project).
namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Access to one compound file at a time: open it, work through its root storage, commit the
    /// changes, close it. Changes are transacted: only <see cref="Commit"/> writes them to the
    /// file; closing without it drops them.
    /// </summary>
    public interface IVCCompoundFileHelper
    {
        /// <summary>
        /// Opens an existing compound file; a file opened before is closed first.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="readOnly">True to only read it; false to change it (transacted).</param>
        /// <returns>True when the file is open.</returns>
        bool OpenCompoundFile(string path, bool readOnly);

        /// <summary>
        /// The root storage of the open file.
        /// </summary>
        /// <returns>The root storage; a failure when no file is open.</returns>
        IVCResult<IVCCFStorageHelper> OpenRootStorage();

        /// <summary>
        /// Writes the changes made since opening (or the last commit) to the file.
        /// </summary>
        /// <param name="consolidate">True to also give back the space that unused sectors take.</param>
        /// <returns>True when the changes are in the file.</returns>
        bool Commit(bool consolidate);

        /// <summary>
        /// Closes the file; changes not committed are dropped. Storages and streams taken from
        /// it can't be used afterwards.
        /// </summary>
        void Close();
    }
}
