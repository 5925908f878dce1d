// Stand-in for the utilities library's VCHwndHost: an HwndHost that embeds a foreign window handle.
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Hosts a child window given by its handle.
    /// </summary>
    public class VCHwndHost : HwndHost
    {
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            return new HandleRef(this, IntPtr.Zero);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }
    }
}
