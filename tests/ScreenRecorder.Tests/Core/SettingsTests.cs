/*
 * Points the settings singleton at a temporary file and checks defaults when no file exists, a
 * save followed by a read, a file missing keys and an unparsable file. ReadConfig replaces
 * in-memory values with the file's and fills absent keys with defaults.
 */
using ScreenRecorderPlus.Core.Configs;
using Xunit;

namespace ScreenRecorder.Tests.Core;

public class SettingsTests
{
    [Fact]
    public void SettingsSurviveSaveAndReadAndFallBackToDefaults()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The ScreenRecorder folder does not exist yet, so the save must create it.
        SettingConfigSingletonProvider.ConfigFile = Path.Combine(dir, "ScreenRecorder", "Setting.json");

        // First run: no file yet.
        SettingConfigSingletonProvider.GetInstance.ReadConfig();
        var config = SettingConfigSingletonProvider.GetInstance;
        Assert.Equal("mp4", config.VideoFormat);
        Assert.Equal("2", config.FPSIndex);
        Assert.True(config.ShowFloatingWindow && config.RecordCursor && config.RecordCountDown);
        Assert.Null(config.HotKeyJson);

        config.IsLenoveModel = true;
        config.VideoFormat = "avi";
        config.DefaultPath = dir;
        config.IsCompatibleMode = true;
        config.HotKeyJson = "";
        config.SaveConfig();
        // An unsaved change that the next ReadConfig overwrites with the saved "avi".
        config.VideoFormat = "flv";

        config.ReadConfig();
        config = SettingConfigSingletonProvider.GetInstance;
        Assert.Equal("avi", config.VideoFormat);
        Assert.Equal(dir, config.DefaultPath);
        Assert.True(config.IsCompatibleMode);
        // A cleared hotkey stays cleared rather than going back to its default.
        Assert.Equal("", config.HotKeyJson);
        // Set from App.config before reading, so the read keeps it.
        Assert.True(config.IsLenoveModel);

        // A file from before a setting existed, and a damaged one.
        File.WriteAllText(SettingConfigSingletonProvider.ConfigFile, "{\"Language\":\"fr\"}");
        // The file lacks VideoFormat, so the in-memory "avi" gives way to the default "mp4".
        config.ReadConfig();
        Assert.Equal("fr", SettingConfigSingletonProvider.GetInstance.Language);
        Assert.Equal("mp4", SettingConfigSingletonProvider.GetInstance.VideoFormat);
        File.WriteAllText(SettingConfigSingletonProvider.ConfigFile, "{\"VideoFormat\":");
        // Truncated JSON: reading does not throw and the defaults come back.
        SettingConfigSingletonProvider.GetInstance.ReadConfig();
        Assert.Equal("mp4", SettingConfigSingletonProvider.GetInstance.VideoFormat);
        // Reached only when every assertion passed; a failure leaves the folder behind.
        Directory.Delete(dir, true);
    }
}
