using System.Windows.Forms;
using Newtonsoft.Json;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    public static class HotKeyHelper
    {
        /// <summary>
        /// Builds and registers the three hotkeys from the settings; run once at start, after
        /// ReadConfig.
        /// </summary>
        public static void InitHotkey()
        {
            var config = SettingConfigSingletonProvider.GetInstance;
            config.StartStopHotKey = Create(config.HotKeyJson, Keys.F1);
            config.PauseResumeHotKey = Create(config.HotkeyJsonPauseResume, Keys.F2);
            config.ScreenshotsHotKey = Create(config.HotkeyJsonScreenshots, Keys.F3);
        }

        // No JSON yet gives the default Alt combination; an empty one is a hotkey the user cleared.
        private static Hotkey Create(string json, Keys defaultKey)
        {
            if (json == null)
            {
                return new Hotkey(defaultKey, Modifiers.Alt);
            }
            var model = json == "" ? null : JsonConvert.DeserializeObject<HotkeyModel>(json);
            return model != null && model.IsActive ? new Hotkey(model.Key, new Modifiers(model.Modifiers)) : new Hotkey(Keys.None, default);
        }
    }
}
