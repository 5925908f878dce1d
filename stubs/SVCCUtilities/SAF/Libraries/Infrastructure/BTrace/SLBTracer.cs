// Stand-in for the outside tracing library: short entry points that hand on to SLBTraceTool.
namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    /// <summary>
    /// Traces through <see cref="SLBTraceTool"/>; see there where the lines go.
    /// </summary>
    public static class SLBTracer
    {
        /// <summary>
        /// Traces a plain text.
        /// </summary>
        public static void Trace(SLBTraceLevelProvider lvl, string text)
        {
            SLBTraceTool.Text(lvl, text);
        }

        /// <summary>
        /// Traces a text, formatted with the arguments when there are any.
        /// </summary>
        public static void Text(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            SLBTraceTool.Text(lvl, fmt, args);
        }
    }
}
