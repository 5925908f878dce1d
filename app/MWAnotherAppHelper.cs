using System;
using System.ComponentModel;
using System.Diagnostics;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The other application of the start info: in StartApp mode it is started here and its process is
    /// tracked; in the other modes only its name is known.
    /// </summary>
    public sealed class MWAnotherAppHelper : IMWAnotherAppHelper, IDisposable
    {
        /// <summary>
        /// How long WaitForClose waits for the other application to end by itself.
        /// </summary>
        private const int CloseTimeoutMs = 10000;

        private Process _process;

        public MWAnotherAppHelper(MWStartInfo startInfo)
        {
            AppName = startInfo.AnotherAppName;
            if (startInfo.Mode != MWModeEnum.StartApp)
            {
                return;
            }
            try
            {
                _process = Process.Start(new ProcessStartInfo(AppName) { UseShellExecute = false });
            }
            catch (Win32Exception ex)
            {
                Console.Error.WriteLine("Can't start {0}: {1}", AppName, ex.Message);
            }
        }

        /// <summary>
        /// Name of the other application.
        /// </summary>
        public string AppName { get; }

        /// <summary>
        /// Process id of the other application, 0 if it was not started here.
        /// </summary>
        public int GetAnotherAppPID()
        {
            return _process?.Id ?? 0;
        }

        /// <summary>
        /// Waits for the other application to end; false if it is still running after the timeout.
        /// </summary>
        public bool WaitForClose()
        {
            return _process == null || _process.WaitForExit(CloseTimeoutMs);
        }

        /// <summary>
        /// Ends the other application.
        /// </summary>
        public void Terminate()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
            }
        }

        public void Dispose()
        {
            _process?.Dispose();
        }
    }
}
