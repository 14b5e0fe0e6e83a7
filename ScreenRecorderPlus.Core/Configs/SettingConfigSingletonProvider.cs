using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using ScreenRecorderPlus.Core.Helpers.HotKeys;

namespace ScreenRecorderPlus.Core.Configs
{
    /// <summary>
    /// The user's settings, stored as JSON under Documents\ScreenRecorder, the folder the
    /// installer removes on uninstall.
    /// </summary>
    public class SettingConfigSingletonProvider
    {
        private static readonly object FileLock = new object();

        public static string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ScreenRecorder", "Setting.json");

        public static SettingConfigSingletonProvider GetInstance { get; private set; } = new SettingConfigSingletonProvider();

        // Comes from App.config at every start, so it is not stored.
        [JsonIgnore]
        public bool IsLenoveModel { get; set; }
        public string Language { get; set; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        public string TimeLimitedRate { get; set; }
        public bool IsCompatibleMode { get; set; }
        public bool IsFirst { get; set; } = true;
        public bool IsFirstActive { get; set; }
        public bool IsFeedBack { get; set; }

        // The live hotkeys; HotKeyHelper.InitHotkey builds them from the JSON below.
        [JsonIgnore]
        public Hotkey StartStopHotKey { get; set; }
        [JsonIgnore]
        public Hotkey PauseResumeHotKey { get; set; }
        [JsonIgnore]
        public Hotkey ScreenshotsHotKey { get; set; }
        // A HotkeyModel each; null until the user changes it, "" once cleared.
        public string HotKeyJson { get; set; }
        public string HotkeyJsonPauseResume { get; set; }
        public string HotkeyJsonScreenshots { get; set; }

        public bool ShowFloatingWindow { get; set; } = true;
        public string FloatingWindowLeft { get; set; }
        public string FloatingWindowTop { get; set; }
        public string FPSIndex { get; set; } = "2";
        public string DefinitionIndex { get; set; } = "2";
        public bool RecordCursor { get; set; } = true;
        public bool RecordCursorClickAndScroll { get; set; }
        public bool RecordCountDown { get; set; } = true;
        public string VideoFormat { get; set; } = "mp4";
        public string DefaultPath { get; set; } = DefaultFolder();

        /// <summary>
        /// Starts again from the defaults and takes what the file holds, so a missing or damaged
        /// file, or one written before a setting existed, leaves the defaults in place.
        /// </summary>
        public void ReadConfig()
        {
            var config = new SettingConfigSingletonProvider { IsLenoveModel = IsLenoveModel };
            try
            {
                JsonConvert.PopulateObject(File.ReadAllText(ConfigFile), config);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
            }
            GetInstance = config;
        }

        public void SaveConfig()
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(this, Formatting.Indented,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            }
        }

        private static string DefaultFolder()
        {
            string videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            return string.IsNullOrEmpty(videos) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : videos;
        }
    }
}
