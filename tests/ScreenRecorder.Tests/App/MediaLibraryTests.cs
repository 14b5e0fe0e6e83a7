/*
 * Builds a day folder and a found-files folder of fake media under the redirected home. It points
 * the settings' DefaultPath there and checks what the media library view model lists, marks as new
 * or broken, and selects. The old DefaultPath is restored after the second load. Write sleeps
 * after each file so the files get distinct write times, which the newest-first order relies on.
 */
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderLeClient.ViewModels.MediaLibrary;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using Xunit;

namespace ScreenRecorder.Tests.App;

[Collection(nameof(AppDataFolder))]
public class MediaLibraryTests
{
    private readonly AppDataFolder folder;

    public MediaLibraryTests(AppDataFolder folder)
    {
        this.folder = folder;
    }

    // An MP4 box: 4-byte big-endian size, 4-byte type, payload.
    private static byte[] Box(string type, int payload)
    {
        var box = new byte[8 + payload];
        // Only the lowest size byte is set, so this holds for boxes under 256 bytes. Box("ftyp",
        // 8), for example, gives a 16-byte box with size byte 0x10.
        box[3] = (byte)box.Length;
        System.Text.Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
        return box;
    }

    private static void Write(string path, params byte[][] boxes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, boxes.SelectMany(b => b).ToArray());
        Thread.Sleep(20);
    }

    [Fact]
    public void RecordingsAndFoundFilesAreListedByKindNewestFirst()
    {
        string day = Path.Combine(folder.Home, "videos", "ScreenRecorderLeClient", "ScreenRecorderFiles", "20240101");
        string found = PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFindFiles_temp");
        // This file has an index (moov) box. The one in the found folder has only ftyp and mdat,
        // and it is the item expected to be broken below.
        Write(Path.Combine(day, "09-00-00.mp4"), Box("ftyp", 8), Box("moov", 8), Box("mdat", 16));
        Write(Path.Combine(found, "09-30-00.mp4"), Box("ftyp", 8), Box("mdat", 16));
        Write(Path.Combine(day, "10-00-00.mp3"), Box("ID3 ", 2));
        Write(Path.Combine(day, "11-00-00.png"), Box("PNG ", 2));
        // Not a media file: four items are expected from these five files.
        Write(Path.Combine(day, "notes.txt"), Box("text", 2));
        string defaultPath = SettingConfigSingletonProvider.GetInstance.DefaultPath;
        SettingConfigSingletonProvider.GetInstance.DefaultPath = Path.Combine(folder.Home, "videos");
        var library = new MediaLibraryPageViewModel();
        library.GetVideoFiles();
        // After a recording, the newest file is marked new and the list rebuilt, as
        // MainWindowViewModel.ShowWindowBottom does; the mark survives the rebuild.
        library.FilteredMediaFiles[0].NewFilePrompt();
        library.ReloadUI();
        Assert.Equal(new[] { true, false, false, false }, library.FilteredMediaFiles.Select(i => i.IsNew));
        library.GetVideoFiles();
        SettingConfigSingletonProvider.GetInstance.DefaultPath = defaultPath;

        var items = library.FilteredMediaFiles;
        // Newest first by write order: the png, the mp3, the found mp4, then the first mp4.
        Assert.Equal(new[] { "11-00-00.png", "10-00-00.mp3", "09-30-00.mp4", "09-00-00.mp4" }, items.Select(i => i.ThisFile.Name));
        Assert.Equal(new[] { MediaFileType.Image, MediaFileType.Audio, MediaFileType.Video, MediaFileType.Video }, items.Select(i => i.MediaType));
        Assert.Equal(new[] { false, false, true, false }, items.Select(i => i.IsFind));

        // A recording cut off before its index was written is offered for repair.
        foreach (var item in items)
        {
            item.Load();
        }
        Assert.Equal(new[] { false, false, true, false }, items.Select(i => i.IsBroken));
        Assert.Equal("09-30-00.mp4", items[2].DisplayName);

        library.IsAllCheckedCommand.Execute(null);
        Assert.True(library.HasSelectedFiles);
        // Unchecking one item clears the select-all box, which leaves the other items checked.
        library.OnlyOneUnchecked = true;
        library.IsAllUncheckedCommand.Execute(null);
        Assert.True(items.All(i => i.IsChecked));
        library.IsAllUncheckedCommand.Execute(null);
        Assert.False(items.Any(i => i.IsChecked));
    }
}
