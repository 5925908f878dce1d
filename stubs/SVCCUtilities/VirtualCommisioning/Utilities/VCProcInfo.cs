// Stand-in for the utilities library's VCProcInfo: what is known of a process, read over
// System.Diagnostics.Process.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// What is known of a process: id, main module name and path, main window title. Id plus
    /// module name identify the process (see <see cref="VCProcCtrl"/>).
    /// </summary>
    public class VCProcInfo
    {
        private const int RetryIntervalMilliseconds = 100;

        /// <summary>
        /// A process given by id, module name and module path.
        /// </summary>
        /// <param name="pid">The process id.</param>
        /// <param name="moduleName">The name of the main module.</param>
        /// <param name="fileName">The full path of the main module.</param>
        public VCProcInfo(int pid, string moduleName, string fileName)
            : this(pid, moduleName, fileName, string.Empty)
        {
        }

        private VCProcInfo(int pid, string moduleName, string fileName, string mainWindowTitle)
        {
            PID = pid;
            ModuleName = moduleName ?? string.Empty;
            FileName = fileName ?? string.Empty;
            MainWindowTitle = mainWindowTitle ?? string.Empty;
        }

        /// <summary>
        /// The process id.
        /// </summary>
        public int PID { get; private set; }

        /// <summary>
        /// The name of the main module; empty when not known.
        /// </summary>
        public string ModuleName { get; private set; }

        /// <summary>
        /// The full path of the main module; empty when not known.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The title of the main window; empty when there is none (always, without a window
        /// system).
        /// </summary>
        public string MainWindowTitle { get; private set; }

        /// <summary>
        /// Reads the information of a running process at once.
        /// </summary>
        /// <param name="pid">The process id.</param>
        /// <returns>The information; a failure when no such process runs.</returns>
        public static VCResult<VCProcInfo> ReadProcessInformation(int pid)
        {
            return ReadProcessInformation(pid, 0);
        }

        /// <summary>
        /// Reads the information of a running process, retrying for up to the given time while
        /// its main module cannot be read yet (a process that is just starting).
        /// </summary>
        /// <param name="pid">The process id.</param>
        /// <param name="timeoutMilliseconds">How long to retry.</param>
        /// <returns>The information; a failure when no such process runs, or when its module
        /// could not be read in time.</returns>
        public static VCResult<VCProcInfo> ReadProcessInformation(int pid, int timeoutMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                Process process = GetRunningProcess(pid);
                if (process == null)
                {
                    SLBTracer.Text(BTraceLevel.Wrn, "Process {0} is not running.", pid);
                    return new VCResult<VCProcInfo>();
                }

                using (process)
                {
                    string moduleName;
                    string fileName;
                    if (ReadMainModule(process, out moduleName, out fileName))
                    {
                        return new VCResult<VCProcInfo>(new VCProcInfo(pid, moduleName, fileName, ReadMainWindowTitle(process)), true);
                    }
                }

                if (watch.ElapsedMilliseconds >= timeoutMilliseconds)
                {
                    SLBTracer.Text(BTraceLevel.Wrn, "Main module of process {0} can't be read.", pid);
                    return new VCResult<VCProcInfo>();
                }
                Thread.Sleep(RetryIntervalMilliseconds);
            }
        }

        /// <summary>
        /// The same process as a list entry of tracked processes.
        /// </summary>
        public IVCActiveProcess ToActiveProcess()
        {
            return new VCActiveProcess(PID, ModuleName, FileName);
        }

        /// <summary>
        /// The running, not exited process of that id, or null.
        /// </summary>
        internal static Process GetRunningProcess(int pid)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(pid);
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                return null;
            }

            try
            {
                if (!process.HasExited)
                {
                    return process;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is Win32Exception || e is NotSupportedException)
            {
                // HasExited may be refused for a foreign process; it was found, so it runs.
                return process;
            }

            process.Dispose();
            return null;
        }

        /// <summary>
        /// Name and path of the main module; false when they can't be read.
        /// </summary>
        internal static bool ReadMainModule(Process process, out string moduleName, out string fileName)
        {
            moduleName = string.Empty;
            fileName = string.Empty;
            try
            {
                ProcessModule module = process.MainModule;
                if (module == null || string.IsNullOrEmpty(module.ModuleName))
                {
                    return false;
                }
                moduleName = module.ModuleName;
                fileName = module.FileName ?? string.Empty;
                return true;
            }
            catch (Exception e) when (e is InvalidOperationException || e is Win32Exception || e is NotSupportedException)
            {
                return false;
            }
        }

        private static string ReadMainWindowTitle(Process process)
        {
            try
            {
                return process.MainWindowTitle;
            }
            catch (Exception e) when (e is InvalidOperationException || e is NotSupportedException || e is PlatformNotSupportedException)
            {
                return string.Empty;
            }
        }
    }
}
