// Stand-in for the utilities library's IVCActiveProcess: a process the middleware keeps track of.
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A process the middleware keeps track of: its id plus its module name, so that a later
    /// process that reuses the id is not taken for it.
    /// </summary>
    public interface IVCActiveProcess
    {
        /// <summary>
        /// The process id.
        /// </summary>
        int Pid { get; }

        /// <summary>
        /// The name of the process's main module (e.g. "tool.exe"); empty when not known.
        /// </summary>
        string ModuleName { get; }

        /// <summary>
        /// The full path of the process's main module; empty when not known.
        /// </summary>
        string FileName { get; }
    }
}
