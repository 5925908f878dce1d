/*
 * Reparents a given child window into a window of another process that is found by title.
 * EmbedWindow checks the title given at construction, looks for the target window and, if both
 * handles are nonzero, calls SetParent to move the child under it. The search goes through every
 * running process that has a main window and descends through that window's children until one has
 * exactly the given title. The main window's own title is never compared, only its descendants.
 * When a match is found, the owning process id is stored in ParentProcessId. Every Process object
 * obtained is disposed before the search returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using BTrace = Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    class MWEmbeddingHostWindowHelper
    {
        public MWEmbeddingHostWindowHelper(string windowTitle)
        {
            _windowTitle = windowTitle;
        }

        /// <summary>
        /// Set only when a title search finds a window, so after a failed search it keeps its
        /// earlier value, which is 0 on a fresh instance.
        /// </summary>
        public int ParentProcessId { get; private set; }


        #region methods
        /// <summary>
        /// Returns false, after tracing an error, in three cases: the stored title is null or
        /// whitespace, either handle is zero, or SetParent reports failure.
        /// </summary>
        public bool EmbedWindow(IntPtr childHwnd)
        {
            if (string.IsNullOrWhiteSpace(_windowTitle))
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err, "no parent window title found!");
                return false;
            }

            IntPtr parentHwnd = this.FindWindowByTitle(_windowTitle);

            if ((parentHwnd == IntPtr.Zero) || (childHwnd == IntPtr.Zero))
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err, "invalid window handles!");
                return false;
            }

            // A zero return from SetParent is treated as failure.
            if (VCWin32NativeDllWrapper.SetParent(childHwnd, parentHwnd) == IntPtr.Zero)
            {
                VMxBTracer.Trace(BTrace.SLBTraceLevelProvider.Err, "can't set parent window!");
                return false;
            }
 
            return true;
        }

        /// <summary>
        /// Walks the processes in the order Process.GetProcesses returns them and stops at the
        /// first one whose window tree contains the title, so that process decides ParentProcessId.
        /// </summary>
        private IntPtr FindWindowByTitle(string title)
        {
            IntPtr hwnd = IntPtr.Zero;

            Process[] processes = Process.GetProcesses();

            IntPtr process_mainWindowHandle = IntPtr.Zero;
            int process_id = 0;

            foreach (Process proc in processes)
            {
                // Reset on each pass so a failed query below leaves zero and is not confused with
                // the previous process's values.
                process_mainWindowHandle = IntPtr.Zero;
                process_id = 0;

                // Reading these properties can throw for a process that has exited or cannot be
                // queried; only the three listed exception types are caught and traced, and any
                // other exception leaves the method.
                try
                {
                    process_mainWindowHandle = proc.MainWindowHandle;
                    process_id = proc.Id;
                }
                catch (Exception ex) when ((ex is InvalidOperationException) || (ex is NotSupportedException) || (ex is PlatformNotSupportedException))
                {
                    VMxBTracer.Text(BTrace.SLBTraceLevelProvider.Err, "Can't get main window handle Exception: {0}!",ex.ToString());
                }

                // Processes without a main window, and processes whose query failed, are skipped.
                if (process_mainWindowHandle == IntPtr.Zero)
                {
                    continue;
                }

                hwnd = FindChildWinTitleRcursively(proc.MainWindowHandle, title);

                if (hwnd != IntPtr.Zero)
                {
                    this.ParentProcessId = process_id;
                    break;
                }
            }

            // Disposal runs after the loop, whether or not a match was found, and covers all
            // processes, not only the ones visited.
            foreach (Process proc in processes)
            {
                proc.Dispose();
            }

            return hwnd;
        }

        /// <summary>
        /// Depth-first search: FindWindowEx is asked first for a direct child with the exact title,
        /// and only when none is found does the method recurse into each enumerated child in order.
        /// It returns the first nonzero hit, or zero for a zero parent or when nothing matches.
        /// </summary>
        private IntPtr FindChildWinTitleRcursively(IntPtr parentHwnd, string title)
        {
            IntPtr childHwnd = IntPtr.Zero;

            if (parentHwnd != IntPtr.Zero)
            {
                childHwnd = VCWin32NativeDllWrapper.FindWindowEx(parentHwnd, IntPtr.Zero, null, title);

                if (childHwnd != IntPtr.Zero)
                {
                    return childHwnd;
                }
                else
                {
                    var tmpHwnd_List = GetAllChildWindows(parentHwnd);
                    foreach (var tmpChildHwnd in tmpHwnd_List)
                    {
                        IntPtr hwnd = this.FindChildWinTitleRcursively(tmpChildHwnd, title);
                        if (hwnd != IntPtr.Zero)
                        {
                            return hwnd;
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Get All Child Windows if exist others
        /// </summary>
        /// <param name="parentHwnd"></param>
        /// <returns></returns>
        private List<IntPtr> GetAllChildWindows(IntPtr parentHwnd)
        {
            List<IntPtr> hwndList = new List<IntPtr>();
            // The callback returns true for every window so enumeration never stops early, and
            // each handle is appended in the order it is reported.
            VCWin32NativeDllWrapper.EnumChildWindows(parentHwnd
                , (wnd, param) =>
                {
                    hwndList.Add(wnd);
                    return true;
                }
            , IntPtr.Zero);  //We can pass any kind of value as "int param".

            return hwndList;
        }


        #endregion methods

        #region members
        /// <summary>
        /// Fixed at construction; a null or whitespace title makes every EmbedWindow call fail
        /// before any search.
        /// </summary>
        private readonly string _windowTitle = "";
      

        #endregion members
    }
}
