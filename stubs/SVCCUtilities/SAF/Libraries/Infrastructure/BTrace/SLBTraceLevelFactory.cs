// Stand-in for the outside tracing library: the callable behind SLBTraceLevelProvider.Err/Wrn/Inf.
using System.Runtime.CompilerServices;

namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    /// <summary>
    /// Makes a level provider that remembers where it was asked for. Invoked as
    /// <c>SLBTraceLevelProvider.Err()</c> the compiler fills in the caller's file and line;
    /// <c>SLBTraceLevelProvider.Err(file, line)</c> passes them explicitly.
    /// </summary>
    public delegate SLBTraceLevelProvider SLBTraceLevelFactory([CallerFilePath] string file = null, [CallerLineNumber] int line = 0);
}
