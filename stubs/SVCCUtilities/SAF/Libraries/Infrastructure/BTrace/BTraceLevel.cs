// Stand-in for the outside tracing library: the severity of a trace line.
namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    /// <summary>
    /// Severity of a trace line. A level converts implicitly to an <see cref="SLBTraceLevelProvider"/>,
    /// so <c>BTraceLevel.Err</c> can be passed wherever a provider is expected.
    /// </summary>
    public enum BTraceLevel
    {
        /// <summary>An error: always written (log file, else stderr).</summary>
        Err,

        /// <summary>A warning: always written (log file, else stderr).</summary>
        Wrn,

        /// <summary>Information: written only to the log file.</summary>
        Inf
    }
}
