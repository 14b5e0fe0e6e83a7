// Stand-in for the analytics SDKs: instead of sending, each event becomes one line of a local log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelviLixAnalysisUnite.Utils;

internal static class EventLog
{
    private static readonly string LogPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ScreenRecorder", "logs", "analytics.log");
    private static readonly object Gate = new object();

    /// <summary>Appends "time, sdk, event, detail"; reporting never stops the app.</summary>
    internal static void Write(string sdk, string eventName, string detail = "")
    {
        string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{sdk}\t{eventName}\t{detail}".Replace("\r", "").Replace("\n", " | ");
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        }
        catch (Exception) { }
    }

    internal static string Join(IEnumerable<KeyValuePair<string, object>> values) =>
        values == null ? "" : string.Join(", ", values.Select(v => v.Key + "=" + v.Value));
}
