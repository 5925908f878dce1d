// Stand-in for the utilities library's compound-file stream access: a stream in a compound file.
namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// A stream (file) in a compound file, read and written as a whole.
    /// </summary>
    public interface IVCCFStreamHelper
    {
        /// <summary>
        /// All bytes of the stream.
        /// </summary>
        /// <returns>The bytes; a failure when the stream can't be read.</returns>
        IVCResult<byte[]> GetData();

        /// <summary>
        /// Replaces all bytes of the stream.
        /// </summary>
        /// <param name="data">The new content.</param>
        /// <returns>False when data is null or the stream can't be written.</returns>
        bool SetData(byte[] data);
    }
}
