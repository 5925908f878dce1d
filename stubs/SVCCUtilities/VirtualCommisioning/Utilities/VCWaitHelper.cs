// Stand-in for the utilities library's VCWaitHelper: lets the calling thread wait.
using System.Threading;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Waits with <see cref="Thread.Sleep(int)"/>.
    /// </summary>
    public class VCWaitHelper : IVCWaitHelper
    {
        /// <summary>
        /// Blocks the calling thread for the given time.
        /// </summary>
        /// <param name="milliseconds">Time to wait, in milliseconds.</param>
        /// <returns>False when the time is negative.</returns>
        public bool Sleep(int milliseconds)
        {
            if (milliseconds < 0)
            {
                return false;
            }

            Thread.Sleep(milliseconds);
            return true;
        }
    }
}
