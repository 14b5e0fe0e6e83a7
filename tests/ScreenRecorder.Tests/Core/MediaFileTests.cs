using ScreenRecorderPlus.Core.Classes;
using Xunit;

namespace ScreenRecorder.Tests.Core;

public class MediaFileTests
{
    [Fact]
    public void DirectorFindsEveryFileAndMimeMappingSortsThem()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "20240101", "Temp"));
        foreach (var name in new[] { "a.mp4", "20240101/b.MP3", "20240101/Temp/c.png", "notes.txt" })
        {
            File.WriteAllText(Path.Combine(dir, name), "");
        }

        var files = new List<FileInfo>();
        ScreenRecorderPlus.Core.Utils.Utils.Director(dir, files);
        var kinds = files.ToDictionary(f => f.Name, f => MimeMapping.GetMimeMapping(f.FullName));

        Assert.Equal(4, kinds.Count);
        Assert.Contains("video", kinds["a.mp4"]);
        Assert.Contains("audio", kinds["b.MP3"]);
        Assert.Contains("image", kinds["c.png"]);
        Assert.DoesNotMatch("image|audio|video", kinds["notes.txt"]);

        // Nothing recorded yet: the folder does not exist.
        var none = new List<FileInfo>();
        ScreenRecorderPlus.Core.Utils.Utils.Director(Path.Combine(dir, "missing"), none);
        Assert.Empty(none);
        Directory.Delete(dir, true);
    }
}
