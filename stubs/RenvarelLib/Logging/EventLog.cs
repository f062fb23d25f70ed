// Stand-in for the maker's support library (RenvarelLib): writes dated lines to a log file.
using System;
using System.IO;

namespace RenvarelLib.Logging
{
    public static class EventLog
    {
        private static readonly object _Lock = new object();
        private static string _LogFile;

        public static void Initialize(string logsDirectory)
        {
            Directory.CreateDirectory(logsDirectory);
            lock (_Lock) _LogFile = Path.Combine(logsDirectory, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        public static void LogInfo(string format, params object[] args) => Write("INFO", format, args);

        public static void LogWarn(string format, params object[] args) => Write("WARN", format, args);

        public static void LogError(string format, params object[] args) => Write("ERROR", format, args);

        private static void Write(string level, string format, object[] args)
        {
            string message = args == null || args.Length == 0 ? format : Format(format, args);
            lock (_Lock)
            {
                if (_LogFile == null) return;
                File.AppendAllText(_LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }

        // Callers also pass an exception after a plain message ("msg", ex): append what does not fit.
        private static string Format(string format, object[] args)
        {
            try { return format.Contains("{0") ? string.Format(format, args) : format + " " + string.Join(" ", args); }
            catch (FormatException) { return format + " " + string.Join(" ", args); }
        }
    }
}
