// Stand-in for the outside tracing library: the level (and caller position) of a trace line.
namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    /// <summary>
    /// Level of one trace line plus, when known, the source position that asked for it.
    /// </summary>
    /// <remarks>
    /// Callers use three shapes, all accepted where an <see cref="SLBTraceLevelProvider"/> is expected:
    /// <list type="bullet">
    /// <item><c>SLBTraceLevelProvider.Err()</c> / <c>Err(file, line)</c>: <c>Err</c> is a static field of the
    /// delegate type <see cref="SLBTraceLevelFactory"/>, so the parentheses invoke it (optional caller-info
    /// parameters) and return a provider.</item>
    /// <item><c>SLBTraceLevelProvider.Err</c> without parentheses: the delegate value itself, turned into a
    /// provider by the implicit conversion from <see cref="SLBTraceLevelFactory"/>.</item>
    /// <item><c>BTraceLevel.Err</c>: turned into a provider by the implicit conversion from
    /// <see cref="BTraceLevel"/>.</item>
    /// </list>
    /// </remarks>
    public sealed class SLBTraceLevelProvider
    {
        /// <summary>Error level; invoke it (<c>Err()</c>) or pass it as it is.</summary>
        public static readonly SLBTraceLevelFactory Err = (file, line) => new SLBTraceLevelProvider(BTraceLevel.Err, file, line);

        /// <summary>Warning level; invoke it (<c>Wrn()</c>) or pass it as it is.</summary>
        public static readonly SLBTraceLevelFactory Wrn = (file, line) => new SLBTraceLevelProvider(BTraceLevel.Wrn, file, line);

        /// <summary>Information level; invoke it (<c>Inf()</c>) or pass it as it is.</summary>
        public static readonly SLBTraceLevelFactory Inf = (file, line) => new SLBTraceLevelProvider(BTraceLevel.Inf, file, line);

        private SLBTraceLevelProvider(BTraceLevel level, string file, int line)
        {
            Level = level;
            File = file;
            Line = line;
        }

        /// <summary>The level of the trace line.</summary>
        public BTraceLevel Level { get; }

        /// <summary>The source file that traced, or null when not known.</summary>
        public string File { get; }

        /// <summary>The source line that traced, or 0 when not known.</summary>
        public int Line { get; }

        /// <summary>
        /// Lets the un-invoked <c>SLBTraceLevelProvider.Err</c> stand for a provider without a caller position.
        /// </summary>
        public static implicit operator SLBTraceLevelProvider(SLBTraceLevelFactory factory)
        {
            return factory?.Invoke(null, 0);
        }

        /// <summary>
        /// Lets <c>BTraceLevel.Err</c> stand for a provider without a caller position.
        /// </summary>
        public static implicit operator SLBTraceLevelProvider(BTraceLevel level)
        {
            return new SLBTraceLevelProvider(level, null, 0);
        }
    }
}
