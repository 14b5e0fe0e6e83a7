using System.Collections.Generic;
using System.IO;

namespace ScreenRecorderPlus.Core.Classes
{
    /// <summary>
    /// MIME types of the media the library lists, by file extension. Other files get the
    /// generic binary type, so the library leaves them out.
    /// </summary>
    public static class MimeMapping
    {
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            [".mp4"] = "video/mp4", [".avi"] = "video/x-msvideo", [".flv"] = "video/x-flv",
            [".mkv"] = "video/x-matroska", [".mov"] = "video/quicktime", [".wmv"] = "video/x-ms-wmv",
            [".mp3"] = "audio/mpeg", [".wav"] = "audio/wav", [".aac"] = "audio/aac",
            [".m4a"] = "audio/mp4", [".wma"] = "audio/x-ms-wma", [".flac"] = "audio/flac",
            [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg",
            [".bmp"] = "image/bmp", [".gif"] = "image/gif"
        };

        public static string GetMimeMapping(string fileName)
        {
            return Types.TryGetValue(Path.GetExtension(fileName).ToLowerInvariant(), out var type) ? type : "application/octet-stream";
        }
    }
}
