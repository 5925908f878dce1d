using System;
using System.Windows;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Interaction logic for MWViewletContainerWindow.xaml
    /// </summary>
    public partial class MWViewletContainerWindow : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MWViewletContainerWindow()
        {
            // Zero means no process has been recorded; it is replaced only after a successful
            // embed.
            ParentProcessId = 0;
            InitializeComponent();
        }

        /// <summary>
        /// Embeds the viewlet window
        /// </summary>
        /// <returns>true if embedded, else otherwise</returns>
        public bool EmbedWindow()
        {
            bool ret = false;
            // The embedding must run on the UI thread because it reads the window's presentation
            // source. Invoke blocks until that work finishes, so the result is available on
            // return.
            if (!Application.Current.CheckAccess())
            {
                // Called by other thread shall be redirected to main UI thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ret = this.EmbedViewletWindow();
                });
            }
            else
            {
                // Called by main UI thread
                ret = this.EmbedViewletWindow();
            }

            return ret;
        }

        /// <summary>
        /// Get viewlet window ID, and embed.
        /// </summary>
        /// <returns></returns>
        private bool EmbedViewletWindow()
        {
            MWEmbeddingHostWindowHelper helper = new MWEmbeddingHostWindowHelper("Siemens.Automation.Sinumerik.One.VMx.Open.HMI");
            IntPtr windowHandle = IntPtr.Zero;
            try
            {
                // FromVisual returns null before the window has a presentation source and after it
                // is closed; reading Handle then throws a NullReferenceException, caught below.
                windowHandle = ((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this)).Handle;
            }
            catch (Exception e) when (e is ArgumentNullException || e is NullReferenceException)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't get main window handle Exception: {0}!", e.ToString());
                return false;
            }

            // On failure the window stays hidden and ParentProcessId keeps its previous value.
            if (!helper.EmbedWindow(windowHandle))
            {
                return false; 
            }
            // The process ID is recorded from the helper after a successful embed so that other
            // components can use it for cleanup.
            ParentProcessId = helper.ParentProcessId;

            // Now show viewlet.
            this.Visibility = Visibility.Visible;
            this.Show();

            return true;
        }

        /// <summary>
        /// Parent process ID (may be needed, if there is a component that needs the parent process for cleanup purposes)
        /// </summary>
        public int ParentProcessId
        {
            get;
            private set;
        }
    }
}
