using System;
using System.IO;

namespace Torlavex.Common
{
    public static class TorlavexDev
    {
        /// <summary>Appends the library's errors and warnings to its log file.</summary>
        public static class Logger
        {
            private static readonly object s_lock = new object();

            /// <summary>Set under the app's data folder by AppManager.Start.</summary>
            public static string LogFile { get; set; } = Path.Combine(Path.GetTempPath(), "Torlavex.log");

            public static void Error(Exception ex, string tag = null) => Write("ERROR", tag, ex?.ToString());

            public static void Error(string message, string tag) => Write("ERROR", tag, message);

            public static void Warn(string message, string tag) => Write("WARN", tag, message);

            private static void Write(string level, string tag, string message)
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} [{tag}] {message}{Environment.NewLine}");
                }
            }
        }
    }
}
