using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ScreenRecorderPlus.Core.Record;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class CameraHelper
    {
        public static bool CheckCameraDevice()
        {
            return FFmpegUtil.ListDevices("video").Count > 0;
        }

        /// <summary>
        /// Opens Windows' Camera app, so the camera is on screen while it is recorded.
        /// </summary>
        public static void ShowCamera()
        {
            Process.Start("microsoft.windows.camera:");
        }

        /// <summary>
        /// Joins the parts of one recording, in order, into outputPath. The parts share their
        /// encoding, so their streams are copied.
        /// </summary>
        public static Task<bool> CombineVideo(List<VoiceChannelItem> parts, string outputPath)
        {
            return Task.Run(() =>
            {
                string list = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllLines(list, parts.Select(p => ConcatLine(p.FilePath)));
                bool done = FFmpegUtil.FFmpegCombineVideo($"-y -f concat -safe 0 -i \"{list}\" -c copy \"{outputPath}\"");
                File.Delete(list);
                return done;
            });
        }

        /// <summary>
        /// Writes the stretch of input from start, lasting duration, to output.
        /// </summary>
        public static bool ExportVideo(string input, TimeSpan start, TimeSpan duration, string output)
        {
            return FFmpegUtil.FFmpegCombineVideo($"-y -i \"{input}\" -ss {start} -t {duration} -c copy \"{output}\"");
        }

        // A line of an ffmpeg concat list; a quote in the path is escaped as the format asks.
        internal static string ConcatLine(string path) => "file '" + path.Replace("'", "'\\''") + "'";
    }
}
