// Stand-in for the utilities library's VCThreadEventEnum: what a worker thread reports.
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Events a worker thread reports to its listeners. The names callers use for one moment are
    /// one value: a thread that reports Start is seen by a listener waiting for Thread_Start.
    /// </summary>
    public enum VCThreadEventEnum
    {
        /// <summary>The thread has started its work.</summary>
        eThreadStarted = 0,

        /// <summary>Same as <see cref="eThreadStarted"/>.</summary>
        Start = eThreadStarted,

        /// <summary>Same as <see cref="eThreadStarted"/>.</summary>
        Thread_Start = eThreadStarted,

        /// <summary>The thread has finished its work.</summary>
        eThreadFinished = 1,

        /// <summary>Same as <see cref="eThreadFinished"/>.</summary>
        Stop = eThreadFinished
    }
}
