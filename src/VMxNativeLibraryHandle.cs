/*
 * Loads a native library on construction and holds its module handle in a SafeHandle, so the
 * runtime frees it through FreeLibrary when the handle is disposed or finalized. A failed load is
 * traced as an error instead of thrown, which leaves a zero handle that IsInvalid reports.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using Siemens.VirtualCommisioning.Utilities;
using Microsoft.Win32.SafeHandles;

using Siemens.SAF.Libraries.Infrastructure.BTrace;


namespace Siemens.VirtualPlatform.Middleware
{
    public class VMxNativeLibraryHandle : SafeHandle
    {
        private string _filename = null;

        public VMxNativeLibraryHandle(string filename) : base(IntPtr.Zero, true)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException("Invalid filename, must be not empty!");
            }
            _filename = filename;

            IntPtr handle = VCWin32NativeDllWrapper.LoadLibraryEx(filename, IntPtr.Zero, VCWin32NativeDllWrapper.LoadLibraryFlags.LOAD_WITH_ALTERED_SEARCH_PATH);
            if (handle == IntPtr.Zero)
            {
                int errorCode = Marshal.GetLastWin32Error();
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't load library {0} (code={1})", filename, errorCode);
            }

            // Storing even a zero handle keeps IsInvalid true, so the runtime never calls
            // ReleaseHandle for a library that failed to load.
            SetHandle(handle);
        }

        public override bool IsInvalid => (handle == IntPtr.Zero);

        /// <summary>
        /// Returning false after tracing the filename tells the runtime that FreeLibrary failed.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            if (!VCWin32NativeDllWrapper.FreeLibrary(handle))
            {
                int errorCode = Marshal.GetLastWin32Error();
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't free library {0} (code={1})", _filename, errorCode);
                return false;
            }

            return true;
        }
    }
}
