/*
 * Exposes ole32's StgIsStorageFile to test whether a file is a structured storage file.
 */
using System;
using System.Runtime.InteropServices;

namespace Siemens.VirtualPlatform.Middleware
{
    class VMxNativeStorageFileWrapper
    {
        [DllImport("ole32.dll", EntryPoint = "StgIsStorageFile")]
        public static extern int StgIsStorageFile([MarshalAs(UnmanagedType.LPWStr)] String pwcsName);
    }
}
