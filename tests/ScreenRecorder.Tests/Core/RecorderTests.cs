/*
 * Runs Recorder, FFmpegUtil and CameraHelper against a bash script saved as ffmpeg.exe in a
 * temporary folder, then checks recorder state, the files produced and the command lines the
 * script logged. RecordingConfig and FFmpegPath are static and some tests change them, so the
 * constructor resets them for each test. Recording tests go Start, then Pause/Continue or
 * SwitchPart, then Stop; the argument tests call the static builders directly.
 */
using System.Drawing;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Record;
using Xunit;

namespace ScreenRecorder.Tests.Core;

/// <summary>
/// The engine against a script standing in for ffmpeg.exe: it logs its arguments and any concat
/// list, lists two cameras and two microphones (new and old output style), waits for "q" when
/// it captures, and writes its output file. Arguments reach it unquoted.
/// </summary>
public class RecorderTests : IDisposable
{
    /// <summary>
    /// Each call appends its arguments, and the text of any .txt argument, to calls.log, and takes
    /// its last argument as the output file. Listing writes the devices to stderr and exits 1,
    /// capture runs block until a "q" line arrives on stdin, arguments containing "fail" exit 1,
    /// and every other run writes a line of text to the output file.
    /// </summary>
    private const string Script = """
        #!/bin/bash
        log="$(dirname "$0")/calls.log"
        echo "$*" >> "$log"
        for a; do out="$a"; case "$a" in *.txt) cat "$a" >> "$log";; esac; done
        case "$*" in
          *list_devices*)
            printf '%s\n' '[dshow] DirectShow video devices' '[dshow]  "Old Cam"' '[dshow] DirectShow audio devices' \
              '[dshow]  "Old Mic"' '[dshow] "Cam One" (video)' '[dshow]   Alternative name "@device_x"' '[dshow] "Mic (Realtek)" (audio)' >&2
            exit 1;;
          *desktop*|*ddagrab*|*dshow*) read -r q; [ "$q" = q ] || exit 2;;
          *fail*) exit 1;;
        esac
        echo data > "$out"
        """;

    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private string Log => File.ReadAllText(Path.Combine(dir, "calls.log"));

    public RecorderTests()
    {
        string ffmpeg = Path.Combine(dir, "ffmpeg.exe");
        // Stripping carriage returns keeps bash from seeing "\r" at line ends when the source has
        // Windows line endings; the added newline ends the last line.
        File.WriteAllText(ffmpeg, Script.Replace("\r", "") + "\n");
        // Outside Windows the script needs the execute bit to be started as a process.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(ffmpeg, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        FFmpegUtil.FFmpegPath = ffmpeg;
        RecordingConfig.RecordMode = 0;
        RecordingConfig.AudioModel = 0;
        RecordingConfig.IsCompatibleMode = true;
        RecordingConfig.IsCapureMouse = true;
        RecordingConfig.FPS = 30;
        RecordingConfig.VideoQuality = 2;
        RecordingConfig.RecordRect = new Rectangle(0, 0, 1920, 1080);
        RecordingConfig.RecordFormat = "mp4";
        RecordingConfig.AudioAmptifyRate = 1;
        RecordingConfig.MicAmptifyRate = 1.5f;
        RecordingConfig.SavePath = Path.Combine(dir, "out");
        RecordingConfig.SaveFileName = "12-00-00";
    }

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void PauseAndContinueMakeSegmentsJoinedIntoTheFileAtStop()
    {
        var recorder = new Recorder();
        recorder.Start();
        Assert.Equal(RecordStatus.Recording, recorder.Status);
        Thread.Sleep(50);
        recorder.Pause();
        Assert.Equal(RecordStatus.Paused, recorder.Status);
        // While paused the elapsed time is frozen: 100 ms of sleep must leave RecordMillisencond
        // unchanged.
        long paused = recorder.RecordMillisencond;
        Thread.Sleep(100);
        Assert.Equal(paused, recorder.RecordMillisencond);
        recorder.Continue();
        recorder.Stop();

        string output = Path.Combine(dir, "out", "12-00-00.mp4");
        Assert.Equal(RecordStatus.Stoped, recorder.Status);
        Assert.Equal(output, recorder.CurrentFilePath);
        Assert.True(File.Exists(output));
        Assert.Empty(recorder.ChangeVoiceList);
        var lines = Log.Split('\n');
        // One gdigrab capture per segment: one before the pause and one after Continue.
        Assert.Equal(2, lines.Count(l => l.Contains("-f gdigrab")));
        // The concat list copied into the log holds one "file '<path>'" line per segment, in
        // recording order.
        var joined = lines.Where(l => l.StartsWith("file '")).ToList();
        Assert.Equal(2, joined.Count);
        Assert.EndsWith("0-0.mkv'", joined[0]);
        Assert.EndsWith("0-1.mkv'", joined[1]);
        Assert.Contains($"-c copy {output}", Log);
        // The segments went with the recorder's work folder.
        Assert.False(File.Exists(joined[0].Substring(6).TrimEnd('\'')));
    }

    [Fact]
    public async Task DeviceChangeListsTheFinishedPartAndTheAppMergesAllAtStop()
    {
        var recorder = new Recorder();
        string changedTo = null;
        recorder.AudioDeviceChannelChange += id => changedTo = id;
        recorder.Start();
        Thread.Sleep(30);
        // SwitchPart closes the running part as a finished file and continues recording into a new
        // one.
        recorder.SwitchPart("speakers-2");

        Assert.Equal("speakers-2", changedTo);
        var first = Assert.Single(recorder.ChangeVoiceList);
        Assert.Equal(Path.Combine(dir, "out", "12-00-00.mp4"), first.FilePath);
        Assert.True(File.Exists(first.FilePath));
        // ChangeVoiceChannelTimes holds the elapsed time at the switch, equal to the listed part's
        // length.
        Assert.Equal(first.RecordMillisecond, recorder.ChangeVoiceChannelTimes);
        Assert.Equal(Path.Combine(dir, "out", "12-00-00_1.mp4"), recorder.CurrentFilePath);

        // As MainWindowViewModel.DoStopRecord does it.
        recorder.Stop();
        Assert.True(recorder.ChannelIsNotListed(recorder.CurrentFilePath));
        // Stop leaves the last part unlisted; its length is the total time minus the time at the
        // switch.
        recorder.AddChannelItem(recorder.CurrentFilePath, recorder.RecordMillisencond - recorder.ChangeVoiceChannelTimes);
        Assert.False(recorder.ChannelIsNotListed(recorder.CurrentFilePath));
        string merged = Path.Combine(dir, "out", "12-00-05.mp4");
        // CombineVideo joins the listed parts in list order, which the logged concat list shows as
        // first part, then second.
        Assert.True(await CameraHelper.CombineVideo(recorder.ChangeVoiceList, merged));
        Assert.True(File.Exists(merged));
        Assert.Contains($"file '{first.FilePath}'\nfile '{recorder.CurrentFilePath}'", Log);
    }

    [Fact]
    public void CaptureAndJoinArgumentsFollowModeAudioAndFormat()
    {
        // Compatible mode uses gdigrab with offsets and size from RecordRect and draws the mouse;
        // a null microphone adds no audio input, and VideoQuality 2 gives crf 23.
        Assert.Equal("-y -f gdigrab -framerate 30 -draw_mouse 1 -offset_x 0 -offset_y 0 -video_size 1920x1080 -i desktop"
            + " -c:v libx264 -preset ultrafast -crf 23 -pix_fmt yuv420p -g 60 \"s.mkv\"", Recorder.CaptureArguments(null, "s.mkv"));

        RecordingConfig.IsCompatibleMode = false;
        RecordingConfig.IsCapureMouse = false;
        RecordingConfig.RecordRect = new Rectangle(100, 50, 640, 480);
        RecordingConfig.VideoQuality = 0;
        // VideoQuality 0 gives crf 18; ddagrab frames are brought down from hardware to bgra, and
        // the microphone input gets MicAmptifyRate, 1.5, as its volume.
        Assert.Equal("-y -f lavfi -i ddagrab=framerate=30:draw_mouse=0:offset_x=100:offset_y=50:video_size=640x480,hwdownload,format=bgra"
            + " -thread_queue_size 1024 -f dshow -i audio=\"Mic\" -filter:a volume=1.5 -c:a aac -ar 48000"
            + " -c:v libx264 -preset ultrafast -crf 18 -pix_fmt yuv420p -g 60 \"s.mkv\"", Recorder.CaptureArguments("Mic", "s.mkv"));
        // System sound is mixed with the microphone carried in the segments.
        Assert.Equal("-y -f concat -safe 0 -i \"l.txt\" -i \"s.wav\" -filter_complex \"[1:a]volume=1[s];[0:a][s]amix=inputs=2:duration=first[a]\""
            + " -map \"[a]\" -map 0:v -c:v copy -c:a aac -ar 48000 \"o.mp4\"", Recorder.JoinArguments("l.txt", "s.wav", true, "o.mp4"));

        // RecordMode 2 records audio only: no video input or codec, and the mp3 format selects
        // libmp3lame.
        RecordingConfig.RecordMode = 2;
        RecordingConfig.RecordFormat = "mp3";
        Assert.Equal("-y -thread_queue_size 1024 -f dshow -i audio=\"Mic\" -filter:a volume=1.5 -c:a libmp3lame -ar 48000 \"s.mkv\"",
            Recorder.CaptureArguments("Mic", "s.mkv"));
        // With no segment list and false, the join reads only the system sound file at
        // AudioAmptifyRate.
        Assert.Equal("-y -i \"s.wav\" -filter_complex \"[0:a]volume=1[a]\" -map \"[a]\" -c:a libmp3lame -ar 48000 \"o.mp3\"",
            Recorder.JoinArguments(null, "s.wav", false, "o.mp3"));
    }

    [Fact]
    public void DevicesAreReadFromFfmpegAndExportsReportItsExit()
    {
        // The script's listing mixes section-header lines with lines tagged "(video)" or
        // "(audio)"; both styles are read in listing order and the "Alternative name" line is
        // skipped.
        Assert.True(CameraHelper.CheckCameraDevice());
        Assert.Equal(new[] { "Old Mic", "Mic (Realtek)" }, FFmpegUtil.ListDevices("audio"));
        Assert.Equal(new[] { "Old Cam", "Cam One" }, FFmpegUtil.ListDevices("video"));

        string output = Path.Combine(dir, "cut.mp4");
        // The first TimeSpan goes to -ss and the second to -t, both as hh:mm:ss.
        Assert.True(CameraHelper.ExportVideo("in.mp4", TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(33), output));
        Assert.True(File.Exists(output));
        Assert.Contains($"-y -i in.mp4 -ss 00:00:12 -t 00:00:33 -c copy {output}", Log);
        // A nonzero exit from the script gives false.
        Assert.False(FFmpegUtil.FFmpegCombineVideo("fail"));
        FFmpegUtil.FFmpegPath = Path.Combine(dir, "missing.exe");
        // With no executable at the path the call returns false rather than throwing.
        Assert.False(FFmpegUtil.FFmpegCombineVideo("-i x y"));
    }
}
