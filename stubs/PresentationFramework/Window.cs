// Stand-in for WPF's PresentationFramework at run time under Mono, which has no WPF: it holds just the
// types that Mono needs to load the middleware's viewlet classes. There is no window system here, and
// nothing in the middleware shows the container window before it is loaded, so no member is needed.
using System;
using System.Runtime.InteropServices;

namespace System.Windows
{
    /// <summary>
    /// Base of the viewlet container window.
    /// </summary>
    public class Window
    {
    }
}

namespace System.Windows.Interop
{
    /// <summary>
    /// Base of the utilities' VCHwndHost.
    /// </summary>
    public abstract class HwndHost
    {
        protected abstract HandleRef BuildWindowCore(HandleRef hwndParent);

        protected abstract void DestroyWindowCore(HandleRef hwnd);
    }
}
