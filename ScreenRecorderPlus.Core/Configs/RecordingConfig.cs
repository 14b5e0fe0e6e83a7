using System.Drawing;

namespace ScreenRecorderPlus.Core.Configs
{
    /// <summary>
    /// What the next recording captures and where it goes; the app fills it before each start.
    /// </summary>
    public static class RecordingConfig
    {
        public static bool IsCompatibleMode;
        public static bool IsVip;
        public static int FPS = 24;
        // 0 best to 4 lowest.
        public static int VideoQuality = 2;
        // 0 full screen, 1 region, 2 audio only.
        public static int RecordMode;
        public static Rectangle RecordRect;
        public static bool IsCapureMouse = true;
        public static bool IsShowMouseClickOrScroll;
        public static long RecordMillisecondLimit;
        // mp4, avi, flv or mp3.
        public static string RecordFormat = "mp4";
        // 0 none, 1 system sound, 2 microphone, 3 both.
        public static int AudioModel;
        public static float AudioAmptifyRate = 1;
        public static float MicAmptifyRate = 1;
        public static string SavePath;
        public static string SaveFileName;
        public static string tempSavePath;
    }
}
