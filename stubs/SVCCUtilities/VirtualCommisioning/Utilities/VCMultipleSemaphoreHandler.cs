// Stand-in for the utilities library's VCMultipleSemaphoreHandler: waits for the first of several
// wait handles.
using System;
using System.Linq;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Waits until one of a fixed set of wait handles (e.g. the handles of VCSemaphores) is
    /// signalled.
    /// </summary>
    public class VCMultipleSemaphoreHandler
    {
        private readonly WaitHandle[] _handles;

        /// <summary>
        /// Takes the handles to wait for.
        /// </summary>
        /// <param name="handles">The handles; null entries make the set unusable.</param>
        public VCMultipleSemaphoreHandler(WaitHandle[] handles)
        {
            _handles = handles == null ? new WaitHandle[0] : (WaitHandle[])handles.Clone();
        }

        /// <summary>
        /// True when there is at least one handle and none of them is null.
        /// </summary>
        public bool HasHandlesToWaitFor()
        {
            return _handles.Length > 0 && _handles.All(h => h != null);
        }

        /// <summary>
        /// Blocks until one of the handles is signalled and takes it; a count released meanwhile on
        /// a VCSemaphore among the handles is left to this wait (see VCSemaphore).
        /// </summary>
        /// <returns>The index of the signalled handle; a failure when there is nothing to wait
        /// for or a handle was closed.</returns>
        public VCResult<int> WaitAny()
        {
            if (!HasHandlesToWaitFor())
            {
                SLBTracer.Trace(BTraceLevel.Err, "No handles to wait for!");
                return new VCResult<int>();
            }

            VCSemaphore.CountWaiter(_handles, 1);
            try
            {
                int index = WaitHandle.WaitAny(_handles);
                return new VCResult<int>(index, true);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is AbandonedMutexException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Waiting for handles failed: {0}", e.Message);
                return new VCResult<int>();
            }
            finally
            {
                VCSemaphore.CountWaiter(_handles, -1);
            }
        }
    }
}
