// Stand-in for the utilities library's IVCThreadEventArgs: the arguments of a worker thread event.
namespace Siemens.VirtualCommisioning.Utilities.Interfaces
{
    /// <summary>
    /// Arguments of an event a worker thread reports.
    /// </summary>
    public interface IVCThreadEventArgs
    {
        /// <summary>
        /// What happened.
        /// </summary>
        VCThreadEventEnum ThreadEvent { get; }
    }
}
