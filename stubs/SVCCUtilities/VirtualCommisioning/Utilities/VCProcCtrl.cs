// Stand-in for the utilities library's VCProcCtrl: checks, ends and waits for processes over
// System.Diagnostics.Process.
using System;
using System.ComponentModel;
using System.Diagnostics;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Checks, ends and waits for processes. A process counts as the given one only when both
    /// its id and its main module name match, so a later process that reuses the id is left alone.
    /// </summary>
    public class VCProcCtrl
    {
        /// <summary>
        /// True when the given process still runs: a process of that id runs and its main module
        /// has the given name (compared without case).
        /// </summary>
        public bool IsActiveProcess(VCProcInfo procInfo)
        {
            if (procInfo == null)
            {
                return false;
            }

            Process process = VCProcInfo.GetRunningProcess(procInfo.PID);
            if (process == null)
            {
                return false;
            }

            using (process)
            {
                return IsSameProcess(process, procInfo);
            }
        }

        /// <summary>
        /// Ends the given process at once.
        /// </summary>
        /// <returns>True when it was ended or had already gone; false when the id now belongs to
        /// another program or ending it failed.</returns>
        public bool TerminateProcess(VCProcInfo procInfo)
        {
            if (procInfo == null)
            {
                return false;
            }

            Process process = VCProcInfo.GetRunningProcess(procInfo.PID);
            if (process == null)
            {
                return true;
            }

            using (process)
            {
                if (!IsSameProcess(process, procInfo))
                {
                    SLBTracer.Text(BTraceLevel.Err, "Process {0} is not {1}, not terminated.", procInfo.PID, procInfo.ModuleName);
                    return false;
                }

                try
                {
                    process.Kill();
                    return true;
                }
                catch (InvalidOperationException)
                {
                    // It exited meanwhile.
                    return true;
                }
                catch (Exception e) when (e is Win32Exception || e is NotSupportedException)
                {
                    SLBTracer.Text(BTraceLevel.Err, "Process {0} can't be terminated: {1}", procInfo.PID, e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Waits until the process of that id has exited.
        /// </summary>
        /// <param name="pid">The process id.</param>
        /// <param name="timeoutMilliseconds">The longest wait.</param>
        /// <returns>True when no process of that id runs (any more).</returns>
        public bool WaitForClose(int pid, int timeoutMilliseconds)
        {
            Process process = VCProcInfo.GetRunningProcess(pid);
            if (process == null)
            {
                return true;
            }

            using (process)
            {
                try
                {
                    return process.WaitForExit(timeoutMilliseconds);
                }
                catch (Exception e) when (e is InvalidOperationException || e is Win32Exception)
                {
                    SLBTracer.Text(BTraceLevel.Err, "Waiting for process {0} failed: {1}", pid, e.Message);
                    return false;
                }
            }
        }

        private static bool IsSameProcess(Process process, VCProcInfo procInfo)
        {
            string moduleName;
            string fileName;
            if (string.IsNullOrEmpty(procInfo.ModuleName) || !VCProcInfo.ReadMainModule(process, out moduleName, out fileName))
            {
                return false;
            }

            return string.Equals(moduleName, procInfo.ModuleName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
