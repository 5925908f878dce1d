// Stand-in for the outside tracing library: formats trace lines and writes them to a log.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Siemens.SAF.Libraries.Infrastructure.BTrace
{
    /// <summary>
    /// Writes one line per trace call:
    /// <c>2024-01-31 12:00:00.000 [pid/tid] ERR text (file:line)</c>.
    /// If the environment variable VMX_TRACE_FILE names a file, every line (all levels) is appended
    /// to it; otherwise Err and Wrn lines go to stderr and Inf lines are dropped.
    /// </summary>
    public static class SLBTraceTool
    {
        /// <summary>Environment variable that names the log file.</summary>
        public const string TraceFileVariable = "VMX_TRACE_FILE";

        private static readonly object _writeLock = new object();

        private static int _processId;

        /// <summary>
        /// Traces a printf-style format string with integer arguments: each %d takes the next
        /// argument.
        /// </summary>
        public static void Trace(SLBTraceLevelProvider lvl, string fmt, params int[] args)
        {
            int next = 0;
            Write(lvl, Regex.Replace(fmt ?? string.Empty, "%d", match => args != null && next < args.Length
                ? args[next++].ToString(CultureInfo.InvariantCulture) : match.Value));
        }

        /// <summary>
        /// Traces a format string with arguments of any type.
        /// </summary>
        public static void TraceX(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            Write(lvl, Format(fmt, args));
        }

        /// <summary>
        /// Traces a text, formatted with the arguments when there are any.
        /// </summary>
        public static void Text(SLBTraceLevelProvider lvl, string fmt, params object[] args)
        {
            Write(lvl, Format(fmt, args));
        }

        private static string Format(string fmt, object[] args)
        {
            if (fmt == null)
            {
                fmt = string.Empty;
            }
            // Without arguments the text is taken as it is, so braces in it do no harm.
            if (args == null || args.Length == 0)
            {
                return fmt;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, fmt, args);
            }
            catch (FormatException)
            {
                return fmt + " | " + string.Join(", ", args);
            }
        }

        private static void Write(SLBTraceLevelProvider lvl, string text)
        {
            BTraceLevel level = lvl?.Level ?? BTraceLevel.Err;
            string path = Environment.GetEnvironmentVariable(TraceFileVariable);
            bool toFile = !string.IsNullOrWhiteSpace(path);
            if (!toFile && level == BTraceLevel.Inf)
            {
                return;
            }

            StringBuilder line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            line.Append(" [").Append(GetProcessId()).Append('/').Append(Thread.CurrentThread.ManagedThreadId).Append("] ");
            line.Append(level.ToString().ToUpperInvariant()).Append(' ').Append(text);
            if (!string.IsNullOrEmpty(lvl?.File))
            {
                line.Append(" (").Append(lvl.File).Append(':').Append(lvl.Line).Append(')');
            }

            lock (_writeLock)
            {
                if (toFile)
                {
                    try
                    {
                        using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                        {
                            writer.WriteLine(line.ToString());
                        }
                        return;
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                    {
                        // The log file cannot be written: fall back to stderr for this line.
                        line.Append(" [log file ").Append(path).Append(" not writable: ").Append(ex.Message).Append(']');
                    }
                }
                Console.Error.WriteLine(line.ToString());
            }
        }

        private static int GetProcessId()
        {
            if (_processId == 0)
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    _processId = process.Id;
                }
            }
            return _processId;
        }
    }
}
