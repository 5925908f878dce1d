/*
 * Manages a single viewlet container window. LoadViewlets replaces any existing window with a
 * newly shown one, UnloadViewlets closes and forgets it, and EmbedViewletsWindow asks the window
 * to embed itself when one exists. SetKeybordHook needs a loaded window with a nonzero parent
 * process id. It then sends a RegisterForeignProcessID perform command to all components twice:
 * first with this process's id, then with the window's parent process id. The window field is the
 * only state the methods share, so the hook and embedding only take effect between a load and an
 * unload.
 */
using System;
using System.Diagnostics;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The Viewlet Hosting Service.
    /// </summary>
    public class MWViewletHostingService : IMWViewletHostingService
    {

        #region Fields

        /// <summary>
        /// Null before the first load and after an unload. Every method that uses it checks for
        /// that case first.
        /// </summary>
        private MWViewletContainerWindow _hmiContainerWindow;
        private IMWServiceProvider _serviceProvider;

        #endregion

        /// <summary>
        ///     The constructor provides all other constructors in order to support the dependency injection without MEF.
        /// </summary>
        public MWViewletHostingService(IMWServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <see cref="IMWViewletHostingService.SetKeybordHook"></see>
        public bool SetKeybordHook()
        {
            if (_hmiContainerWindow == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access viewlet container window!");
                return false;
            }

            // A parent process id of zero is treated as having no parent, so nothing is sent.
            if (_hmiContainerWindow.ParentProcessId == 0)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "no valid parent id!");
                return false;
            }

            if (_serviceProvider == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access service provider!");
                return false;
            }

            int ownProcessId;
            try
            {
                // Only these two exception types are caught and turned into false; any other
                // exception propagates to the caller.
                ownProcessId = Process.GetCurrentProcess().Id;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is PlatformNotSupportedException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get current process id! Exception: {0}", ex.ToString());
                return false;
            }

            // This process's id is sent first. If that fails, the parent id is not sent. If the
            // second send fails, the first registration has already gone out and is not undone.
            if (!SendRegisterForeignPIDCommand(ownProcessId))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't set foreign PID of current process!");
                return false;
            }

            if (!SendRegisterForeignPIDCommand(_hmiContainerWindow.ParentProcessId))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't set foreign PID of container window process!");
                return false;
            }

            return true;
        }

        /// <see cref="IMWViewletHostingService.LoadViewlets"></see>
        public bool LoadViewlets()
        {
            // A new window is created on every call; an earlier one is closed first.
            _hmiContainerWindow?.Close();
            _hmiContainerWindow = new MWViewletContainerWindow();
            try
            {
                // If Show throws, the field still refers to the new window. A later UnloadViewlets
                // or LoadViewlets will therefore close it.
                _hmiContainerWindow.Show();
            }
            catch (InvalidOperationException ex)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}", ex.ToString());
                return false;
            }

            return true;
        }

        /// <see cref="IMWViewletHostingService.UnloadViewlets"></see>
        public bool UnloadViewlets()
        {
            if (_hmiContainerWindow == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access hmi container windows!");
                return false;
            }

            _hmiContainerWindow.Close();

            // Clearing the field makes a second unload return false, and makes EmbedViewletsWindow
            // return true without doing anything.
            _hmiContainerWindow = null;

            return true;
        }

        /// <see cref="IMWViewletHostingService.EmbedViewletsWindow"/>
        public bool EmbedViewletsWindow()
        {
            if (!AreViewletHostsInstantiated())
            {
                // Having no window counts as success, because there is nothing to embed.
                return true;
            }

            if (_hmiContainerWindow == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access hmi container windows!");
                return false;
            }

            return _hmiContainerWindow.EmbedWindow();
        }

        /// <summary>
        ///     Are the viewlets hosts already initialized?
        /// </summary>
        /// <returns>True if the hosts are initialized False in any other case.</returns>
        private bool AreViewletHostsInstantiated()
        {
            if (_hmiContainerWindow == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Send the foreign pid command to the OA.
        /// </summary>
        /// <param name="pid">Pid.</param>
        /// <returns>True if the command was sent successfully, False in any other case.</returns>
        private bool SendRegisterForeignPIDCommand(int pid)
        {
            // Zero is rejected without a trace; SetKeybordHook writes the error message when it
            // receives false.
            if (pid == 0)
            {
                return false;
            }

            var perf = new MWPerformCommandTool(_serviceProvider.ComponentService);
            // The id is sent as a decimal string; for example, 4120 becomes "4120".
            if (!perf.SendPerformCommandToAllComponents("RegisterForeignProcessID", pid.ToString()))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't send another app PID!");
                return false;
            }

            return true;
        }
    }
}
