using System;
using System.Diagnostics;

namespace Logger
{
    /// <summary>
    /// Writes error entries to the trace log.
    /// </summary>
    public static class EventLogger
    {
        public static void WriteEntry(string source, string message)
        {
            Trace.TraceError("{0}: {1}", source, message);
        }

        public static void WriteEntry(string source, Exception exc)
        {
            WriteEntry(source, exc.ToString());
        }
    }
}
