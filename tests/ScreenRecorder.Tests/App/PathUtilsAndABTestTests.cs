/*
 * Checks the app's path helpers and the A/B group chooser against the redirected home folder. The
 * path test puts temp recordings inside a day folder and at the top of the temp folder, then
 * expects both listed and then cleared. The count test sets PaymentConfig.NPUser and resets it in
 * finally, so later tests see no user. The A/B tests delete the saved group file first, so each
 * choice starts with nothing saved.
 */
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;
using Xunit;

namespace ScreenRecorder.Tests.App;

[Collection(nameof(AppDataFolder))]
public class PathUtilsAndABTestTests
{
    private readonly AppDataFolder folder;

    public PathUtilsAndABTestTests(AppDataFolder folder)
    {
        this.folder = folder;
    }

    [Fact]
    public void TempRecordingsAreListedAcrossDayFoldersAndClearedWithTheirFolders()
    {
        // Guard: everything below deletes, so it must run in the redirected folder only.
        Assert.StartsWith(folder.Home, PathUtils.RootFolder);
        string temp = PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp");
        Directory.CreateDirectory(Path.Combine(temp, "20240101"));
        File.WriteAllText(Path.Combine(temp, "20240101", "10-00-00.mp4"), "x");
        File.WriteAllText(Path.Combine(temp, "11-00-00.mp3"), "x");

        // Sorted here so the assertion does not depend on listing order.
        Assert.Equal(new[] { "10-00-00.mp4", "11-00-00.mp3" }, PathUtils.GetTempVideoFile().Select(f => f.Name).OrderBy(n => n));

        PathUtils.DeletVideoTempAllFile();
        // Clearing removes the contents, including the day folder, but keeps the temp folder
        // itself.
        Assert.True(Directory.Exists(temp));
        Assert.Empty(Directory.EnumerateFileSystemEntries(temp));
        Assert.Equal(Path.Combine(PathUtils.RootFolder, "ScreenRecorderFindFiles_temp", "a.mp4"), PathUtils.GetFindVideoPath("a.mp4"));
    }

    [Fact]
    public void SingleSaveUsesAreCountedOnlyForASignedInUser()
    {
        try
        {
            PaymentConfig.NPUser = null;
            Assert.Equal(0, PathUtils.GetFunctionOnces());
            PaymentConfig.NPUser = new NPUserInfo
            {
                functions = new[]
                {
                    new Dictionary<string, string> { { "functionCode", "0387" }, { "useNumber", "2" } },
                    new Dictionary<string, string> { { "functionCode", "0388" }, { "useNumber", "5" } }
                }
            };
            // The count comes from the "0387" entry's 2 uses, not the "0388" entry's 5.
            Assert.Equal(2, PathUtils.GetFunctionOnces());
        }
        finally
        {
            PaymentConfig.NPUser = null;
        }
    }

    [Fact]
    public void AGroupOnceSavedIsKeptWhenTheTestOpensLater()
    {
        var ab = new ABTest();
        string file = ABTest.userShowTripFileName;
        string roleFile = PathUtils.CreatUserRoleFilePath(file, ABTest.userRoleFoderName);
        File.Delete(roleFile);
        // Group weights are 0 for a and 1 for b, so a draw with the test open can only pick b.
        string closed = "{\"abRecordTrip\":{\"isOpen\":\"0\",\"ab_config\":[{\"a\":\"0\"},{\"b\":\"1\"}]}}";
        string open = closed.Replace("\"isOpen\":\"0\"", "\"isOpen\":\"1\"");

        // Closed: the default group, saved.
        Assert.Equal("a", ab.analyticalData(closed, file, "abRecordTrip"));
        Assert.Equal("a", File.ReadAllText(roleFile));
        // Open: the saved group wins over a new draw.
        Assert.Equal("a", ab.analyticalData(open, file, "abRecordTrip"));
        // Open with nothing saved: drawn by the weights (all of them on b), then saved.
        File.Delete(roleFile);
        Assert.Equal("b", ab.analyticalData(open, file, "abRecordTrip"));
        Assert.Equal("b", File.ReadAllText(roleFile));
    }

    [Theory]
    [InlineData("{\"abUserRole\":{\"isOpen\":\"1\",\"ab_config\":[{\"a\":\"1\"}]}}", "ABTestUserRole.txt", "abUserRole", "b")]
    [InlineData("{\"abEvritraLimit\":{\"isOpen\":\"1\",\"ab_config\":[{\"c\":\"0.5\"},{\"d\":\"0.5\"}]}}", "ABTestUserRole.txt", "abEvritraLimit", "a")]
    [InlineData("not json", "ABEvritraLimit.txt", "abEvritraLimit", "a")]
    public void FixedGroupsAndFallbacks(string config, string file, string key, string expected)
    {
        // Clears any saved group so the result comes from the config alone. In the first row the
        // only group is a, with weight 1, yet b is expected. The second row has only groups c and
        // d and expects a. A config that is not JSON also gives a.
        File.Delete(PathUtils.CreatUserRoleFilePath(file, ABTest.userRoleFoderName));
        Assert.Equal(expected, new ABTest().analyticalData(config, file, key));
    }
}
