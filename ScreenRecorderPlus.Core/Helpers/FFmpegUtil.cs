using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace ScreenRecorderPlus.Core.Helpers
{
    /// <summary>
    /// Runs the ffmpeg.exe shipped in the FFMPEG folder beside the app.
    /// </summary>
    public static class FFmpegUtil
    {
        public static string FFmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG", "ffmpeg.exe");

        /// <summary>
        /// Runs ffmpeg with args to its end; true when it exits with 0.
        /// </summary>
        public static bool FFmpegCombineVideo(string args)
        {
            try
            {
                using (var ffmpeg = Start(args, false, false))
                {
                    ffmpeg.WaitForExit();
                    return ffmpeg.ExitCode == 0;
                }
            }
            catch (Win32Exception)
            {
                // ffmpeg.exe is missing.
                return false;
            }
        }

        internal static Process Start(string args, bool redirectInput, bool redirectError)
        {
            return Process.Start(new ProcessStartInfo(FFmpegPath, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = redirectInput,
                RedirectStandardError = redirectError
            });
        }

        /// <summary>
        /// The DirectShow devices of a kind ("video" or "audio") by the names ffmpeg takes. Newer
        /// ffmpeg marks each device with its kind, older ones list them under a heading per kind.
        /// </summary>
        internal static List<string> ListDevices(string kind)
        {
            var names = new List<string>();
            string text;
            try
            {
                using (var ffmpeg = Start("-hide_banner -list_devices true -f dshow -i dummy", false, true))
                {
                    text = ffmpeg.StandardError.ReadToEnd();
                    ffmpeg.WaitForExit();
                }
            }
            catch (Win32Exception)
            {
                return names;
            }
            string section = null;
            foreach (string line in text.Split('\n'))
            {
                if (line.Contains("DirectShow video devices")) section = "video";
                if (line.Contains("DirectShow audio devices")) section = "audio";
                int first = line.IndexOf('"'), last = line.LastIndexOf('"');
                if (last <= first || line.Contains("Alternative name")) continue;
                string tail = line.Substring(last + 1);
                if (tail.Contains(kind) || (!tail.Contains("(") && section == kind))
                {
                    names.Add(line.Substring(first + 1, last - first - 1));
                }
            }
            return names;
        }
    }
}
