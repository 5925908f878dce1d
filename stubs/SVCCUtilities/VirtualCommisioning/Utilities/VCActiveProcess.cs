// Stand-in for the utilities library's VCActiveProcess: a process the middleware keeps track of.
namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// A process the middleware keeps track of: id, module name and module path.
    /// </summary>
    public class VCActiveProcess : IVCActiveProcess
    {
        /// <summary>
        /// A process known only by its id (e.g. to remove it from a list by id).
        /// </summary>
        /// <param name="pid">The process id.</param>
        public VCActiveProcess(int pid)
            : this(pid, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// A process known by id, module name and module path.
        /// </summary>
        /// <param name="pid">The process id.</param>
        /// <param name="moduleName">The name of the main module.</param>
        /// <param name="fileName">The full path of the main module.</param>
        public VCActiveProcess(int pid, string moduleName, string fileName)
        {
            Pid = pid;
            ModuleName = moduleName ?? string.Empty;
            FileName = fileName ?? string.Empty;
        }

        /// <summary>
        /// The process id.
        /// </summary>
        public int Pid { get; private set; }

        /// <summary>
        /// The name of the main module; empty when not known.
        /// </summary>
        public string ModuleName { get; private set; }

        /// <summary>
        /// The full path of the main module; empty when not known.
        /// </summary>
        public string FileName { get; private set; }
    }
}
