/*
 * Thin wrappers that forward trace calls to SLBTraceTool without changing the level, format or
 * arguments. Trace accepts integer arguments only, while TraceX and Text accept arbitrary objects.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualPlatform.Middleware
{
    internal static class VMxBTracer
    {
        public static void Trace(SLBTraceLevelProvider lvl, string fmt, params int[] args)
        {
            SLBTraceTool.Trace(lvl, fmt, args);
        }

        public static void TraceX(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            SLBTraceTool.TraceX(lvl, fmt, args);
        }

        public static void Text(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            SLBTraceTool.Text(lvl, fmt, args);
        }

        /// <summary>
        /// Callers that name no level report failures, so these trace at error level.
        /// </summary>
        public static void Trace(string fmt, params int[] args)
        {
            // Goes through the levelled overload, so anything added there also applies to these
            // level-free calls.
            Trace(SLBTraceLevelProvider.Err(), fmt, args);
        }

        public static void Text(string fmt, params object[] args)
        {
            Text(SLBTraceLevelProvider.Err(), fmt, args);
        }
    }
}
