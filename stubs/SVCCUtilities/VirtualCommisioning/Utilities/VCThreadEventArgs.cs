// Stand-in for the utilities library's VCThreadEventArgs: the arguments of a worker thread event.
using System;
using Siemens.VirtualCommisioning.Utilities.Interfaces;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Arguments of an event a worker thread reports.
    /// </summary>
    public class VCThreadEventArgs : EventArgs, IVCThreadEventArgs
    {
        /// <summary>
        /// Arguments for the given event.
        /// </summary>
        /// <param name="threadEvent">What happened.</param>
        public VCThreadEventArgs(VCThreadEventEnum threadEvent)
        {
            ThreadEvent = threadEvent;
        }

        /// <summary>
        /// What happened.
        /// </summary>
        public VCThreadEventEnum ThreadEvent { get; private set; }
    }
}
