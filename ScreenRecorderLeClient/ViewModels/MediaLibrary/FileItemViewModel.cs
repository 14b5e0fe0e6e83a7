using GalaSoft.MvvmLight;
using ScreenRecorderPlus.Core.Classes;
using System;
using System.IO;
using System.Text;

namespace ScreenRecorderLeClient.ViewModels.MediaLibrary
{
    /// <summary>
    /// One file of the media library.
    /// </summary>
    public class FileItemViewModel : ViewModelBase
    {
        private bool isChecked;
        private string displayName;
        private bool isBroken;
        private bool isNew;

        /// <summary>
        /// The broken recording the repair window works on.
        /// </summary>
        public static string RepairVideoPath { get; set; }

        // The file last marked new; a rebuilt list (ReloadUI loads each item) marks it again.
        private static string newFilePath;

        public FileInfo ThisFile { get; set; }

        public MediaFileType MediaType { get; set; }

        /// <summary>
        /// True for a file of ScreenRecorderFindFiles_temp, a recording kept there unsaved.
        /// </summary>
        public bool IsFind { get; set; }

        public DateTime SortCreatTime { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; RaisePropertyChanged(() => IsChecked); }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        /// <summary>
        /// A recording that cannot be played: empty, or an MP4 without its index (the "moov" box
        /// that is written last, so a recording cut off by a crash lacks it).
        /// </summary>
        public bool IsBroken
        {
            get { return isBroken; }
            set { isBroken = value; RaisePropertyChanged(() => IsBroken); }
        }

        /// <summary>
        /// Marks the file just recorded.
        /// </summary>
        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; RaisePropertyChanged(() => IsNew); }
        }

        public void Load()
        {
            DisplayName = ThisFile.Name;
            IsNew = ThisFile.FullName == newFilePath;
            ThisFile.Refresh();
            IsBroken = MediaType == MediaFileType.Video && (ThisFile.Length == 0 || (IsMp4(ThisFile.Extension) && !HasMoovBox(ThisFile)));
        }

        public void NewFilePrompt()
        {
            newFilePath = ThisFile.FullName;
            IsNew = true;
        }

        private static bool IsMp4(string extension)
        {
            return extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase) || extension.Equals(".mov", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks the top-level boxes (a 4-byte big-endian size, a 4-byte type; size 1 means a
        /// 64-bit size follows, size 0 means up to the end of the file).
        /// </summary>
        private static bool HasMoovBox(FileInfo file)
        {
            using (var stream = file.OpenRead())
            {
                var header = new byte[16];
                long start = 0;
                while (start + 8 <= stream.Length)
                {
                    stream.Position = start;
                    stream.Read(header, 0, 16);
                    if (Encoding.ASCII.GetString(header, 4, 4) == "moov")
                    {
                        return true;
                    }
                    long size = ReadBigEndian(header, 0, 4);
                    if (size == 1)
                    {
                        size = ReadBigEndian(header, 8, 8);
                    }
                    if (size < 8)
                    {
                        return false;
                    }
                    start += size;
                }
                return false;
            }
        }

        private static long ReadBigEndian(byte[] bytes, int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | bytes[offset + i];
            }
            return value;
        }
    }
}
