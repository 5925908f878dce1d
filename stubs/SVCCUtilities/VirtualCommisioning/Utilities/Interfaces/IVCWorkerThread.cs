// Stand-in for the utilities library's IVCWorkerThread: the work of a thread, run by Thread.Start.
using System;

namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// The work a dedicated thread runs, and how it reports and is asked to stop.
    /// </summary>
    public interface IVCWorkerThread
    {
        /// <summary>
        /// Raised on the worker thread when it starts and finishes its work.
        /// </summary>
        event EventHandler<IVCThreadEventArgs> ThreadEventListener;

        /// <summary>
        /// The thread body; blocks until the work is asked to stop.
        /// </summary>
        void DoWork();

        /// <summary>
        /// Asks the work to stop.
        /// </summary>
        void RequestStop();

        /// <summary>
        /// True while the work runs.
        /// </summary>
        bool IsActive();
    }
}
