using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ScreenRecorderLeClient.Classes.ABTest
{
    /// <summary>
    /// Folders and files of the app's own data under Documents\ScreenRecorder, the folder the
    /// installer removes on uninstall.
    /// </summary>
    public static class PathUtils
    {
        public static string RootFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ScreenRecorder");

        /// <summary>
        /// The named folder under the data folder, created if missing.
        /// </summary>
        public static string CreateFileDirectoryIfNeed(string folderName)
        {
            string dir = Path.Combine(RootFolder, folderName);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string CreatUserRoleFilePath(string fileName, string folderName)
        {
            return Path.Combine(CreateFileDirectoryIfNeed(folderName), fileName);
        }

        public static void TxtFileOverwrite(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Parses "0.3" with a dot whatever the system culture; text that is no number gives 0.
        /// </summary>
        public static float StrToFloat(string s)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0;
        }

        /// <summary>
        /// Recordings of non-VIP sessions, kept in ScreenRecorderFiles_temp until they are saved
        /// or dropped.
        /// </summary>
        public static IEnumerable<FileInfo> GetTempVideoFile()
        {
            return new DirectoryInfo(CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp")).EnumerateFiles("*", SearchOption.AllDirectories);
        }

        /// <summary>
        /// Uses of the single-save purchase (function "0387", the one each save takes a use from)
        /// the signed-in user has left; 0 when nobody is signed in.
        /// </summary>
        public static int GetFunctionOnces()
        {
            var functions = PaymentConfig.NPUser?.functions;
            if (functions == null)
            {
                return 0;
            }
            return functions.Where(f => f.TryGetValue("functionCode", out string code) && code == "0387")
                .Sum(f => f.TryGetValue("useNumber", out string n) && int.TryParse(n, out int count) ? count : 0);
        }

        /// <summary>
        /// Empties ScreenRecorderFiles_temp, folder by folder.
        /// </summary>
        public static void DeletVideoTempAllFile()
        {
            var temp = new DirectoryInfo(CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp"));
            foreach (var file in temp.GetFiles())
            {
                file.Delete();
            }
            foreach (var dir in temp.GetDirectories())
            {
                dir.Delete(true);
            }
        }

        /// <summary>
        /// Deletes the segment files of a recording that was split at audio-device changes, once
        /// they have been merged.
        /// </summary>
        public static void DeletVipUserChanneChangeFile(List<VoiceChannelItem> list)
        {
            foreach (var item in list)
            {
                if (File.Exists(item.FilePath))
                {
                    File.Delete(item.FilePath);
                }
            }
        }

        /// <summary>
        /// Where a recording the user did not pay to save is kept, in ScreenRecorderFindFiles_temp;
        /// the media library lists it as a found file.
        /// </summary>
        public static string GetFindVideoPath(string fileName)
        {
            return Path.Combine(CreateFileDirectoryIfNeed("ScreenRecorderFindFiles_temp"), fileName);
        }
    }
}
