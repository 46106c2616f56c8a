using System.Diagnostics;

namespace GARTARO.C1.Framework
{
    /// <summary>
    /// The program's trace log. A failure that should not happen breaks into an attached debugger, and only there.
    /// </summary>
    public static class Log
    {
        public enum TraceLevel
        {
            Tier0,
            Error
        }

        public enum TraceTag
        {
            PersFoldrTags,
            DataLayer
        }

        public static void LogLine(TraceLevel level, TraceTag tag, string text)
        {
            Trace.WriteLine(text, level + " " + tag);
        }

        public static void LogLineAndDebugFail(string text)
        {
            LogLineAndDebugFail(TraceLevel.Error, TraceTag.DataLayer, text);
        }

        public static void LogLineAndDebugFail(TraceLevel level, TraceTag tag, string text)
        {
            LogLine(level, tag, text);
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }
}
