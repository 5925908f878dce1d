// Stand-in for the utilities library's IVCWaitHelper: lets the calling thread wait.
namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Lets the calling thread wait for a time.
    /// </summary>
    public interface IVCWaitHelper
    {
        /// <summary>
        /// Blocks the calling thread for the given time.
        /// </summary>
        /// <param name="milliseconds">Time to wait, in milliseconds.</param>
        /// <returns>False when the time is negative.</returns>
        bool Sleep(int milliseconds);
    }
}
