// Stand-in for the utilities library's VCWin32NativeDllWrapper: native library loading over
// dlopen/dlsym/dlclose (libdl, or libc where dlopen lives there); the window calls fail, as there
// is no window system.
using System;
using System.Runtime.InteropServices;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Native calls under their Win32 names. Library loading is done by the Linux loader; a zero
    /// handle or an empty name is refused rather than handed on (dlsym and dlopen would read them
    /// as "the whole process"). The window calls find nothing and change nothing.
    /// </summary>
    public static class VCWin32NativeDllWrapper
    {
        /// <summary>
        /// Flags of <see cref="LoadLibraryEx"/>.
        /// </summary>
        [Flags]
        public enum LoadLibraryFlags : uint
        {
            /// <summary>Accepted; dlopen always binds all symbols at once (RTLD_NOW) and finds the
            /// library's own dependencies by its run path.</summary>
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008
        }

        /// <summary>
        /// Called for each child window by <see cref="EnumChildWindows"/>.
        /// </summary>
        /// <returns>True to go on.</returns>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        private const int RTLD_NOW = 2;

        private static bool _useLibc;

        /// <summary>
        /// Loads a native library.
        /// </summary>
        /// <param name="fileName">Path of the library.</param>
        /// <param name="hReservedNull">Unused.</param>
        /// <param name="flags">Load flags.</param>
        /// <returns>The library handle, or IntPtr.Zero when it can't be loaded.</returns>
        public static IntPtr LoadLibraryEx(string fileName, IntPtr hReservedNull, LoadLibraryFlags flags)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return IntPtr.Zero;
            }

            // Clears an old error and binds dlerror now: binding it after a failed dlopen would
            // itself clear the error to be read.
            LastError();
            IntPtr handle = Call(() => LibDl.dlopen(fileName, RTLD_NOW), () => LibC.dlopen(fileName, RTLD_NOW));
            if (handle == IntPtr.Zero)
            {
                SLBTracer.Text(BTraceLevel.Err, "dlopen \"{0}\" failed: {1}", fileName, LastError());
            }
            return handle;
        }

        /// <summary>
        /// Finds an exported function of a loaded library.
        /// </summary>
        /// <param name="hModule">A handle from <see cref="LoadLibraryEx"/>.</param>
        /// <param name="procName">Name of the function.</param>
        /// <returns>The function's address, or IntPtr.Zero when there is none.</returns>
        public static IntPtr GetProcAddress(IntPtr hModule, string procName)
        {
            if (hModule == IntPtr.Zero || string.IsNullOrEmpty(procName))
            {
                return IntPtr.Zero;
            }

            return Call(() => LibDl.dlsym(hModule, procName), () => LibC.dlsym(hModule, procName));
        }

        /// <summary>
        /// Unloads a library.
        /// </summary>
        /// <param name="hModule">A handle from <see cref="LoadLibraryEx"/>.</param>
        /// <returns>True when it was unloaded.</returns>
        public static bool FreeLibrary(IntPtr hModule)
        {
            if (hModule == IntPtr.Zero)
            {
                return false;
            }

            return Call(() => LibDl.dlclose(hModule), () => LibC.dlclose(hModule)) == 0;
        }

        /// <summary>
        /// Would make a window the child of another; there are no windows.
        /// </summary>
        /// <returns>Always IntPtr.Zero (failure).</returns>
        public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Would find a child window by class and title; there are no windows.
        /// </summary>
        /// <returns>Always IntPtr.Zero (not found).</returns>
        public static IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Would call the callback for each child window; there are none, so it is never called.
        /// </summary>
        /// <returns>Always false.</returns>
        public static bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
        {
            return false;
        }

        private static string LastError()
        {
            IntPtr message = Call(() => LibDl.dlerror(), () => LibC.dlerror());
            return message == IntPtr.Zero ? "unknown error" : Marshal.PtrToStringAnsi(message);
        }

        /// <summary>
        /// Calls into libdl; where that is missing, into libc (glibc 2.34 and later hold the
        /// dl functions themselves).
        /// </summary>
        private static T Call<T>(Func<T> libDlCall, Func<T> libCCall)
        {
            if (!_useLibc)
            {
                try
                {
                    return libDlCall();
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    _useLibc = true;
                }
            }
            return libCCall();
        }

        private static class LibDl
        {
            [DllImport("libdl.so.2", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern IntPtr dlopen(string fileName, int flags);

            [DllImport("libdl.so.2", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern IntPtr dlsym(IntPtr handle, string symbol);

            [DllImport("libdl.so.2")]
            public static extern int dlclose(IntPtr handle);

            [DllImport("libdl.so.2")]
            public static extern IntPtr dlerror();
        }

        private static class LibC
        {
            [DllImport("libc.so.6", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern IntPtr dlopen(string fileName, int flags);

            [DllImport("libc.so.6", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern IntPtr dlsym(IntPtr handle, string symbol);

            [DllImport("libc.so.6")]
            public static extern int dlclose(IntPtr handle);

            [DllImport("libc.so.6")]
            public static extern IntPtr dlerror();
        }
    }
}
