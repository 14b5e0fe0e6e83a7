using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;

namespace ScreenRecorderPlus.Core.Record
{
    /// <summary>
    /// Records what RecordingConfig describes. ffmpeg captures the screen and the microphone; each
    /// pause ends its run, so a part is a row of segments joined when the part ends. System sound
    /// is taken with WASAPI loopback into one wav per part, written only while a segment's ffmpeg
    /// captures (or, with no ffmpeg, while recording), and mixed in at that join. A change of the
    /// default audio device ends the part: its file is listed in ChangeVoiceList and the next part
    /// goes on in a new file.
    /// </summary>
    public class Recorder : IMMNotificationClient
    {
        private static readonly int[] Crf = { 18, 21, 23, 26, 30 };
        private readonly object sync = new object();
        private readonly Stopwatch clock = new Stopwatch();
        private readonly List<string> segments = new List<string>();
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "ScreenRecorderPlus", Guid.NewGuid().ToString("N"));
        private volatile Process ffmpeg;
        // The ffmpeg that has begun to capture; the sound follows it.
        private volatile Process capturing;
        private Action stopMarker;
        private int part;
        private string micName;
        private MMDeviceEnumerator devices;
        private MMDevice speaker, microphone;
        private WaveFileWriter sound;
        private WasapiOut silence;
        private Timer levels;

        public RecordStatus Status { get; private set; } = RecordStatus.Nonstart;
        // Recorded time; the clock stands still while paused.
        public long RecordMillisencond => clock.ElapsedMilliseconds;
        // RecordMillisencond when the current part began.
        public long ChangeVoiceChannelTimes { get; set; }
        public long SendPreviousMill { get; set; }
        public List<VoiceChannelItem> ChangeVoiceList { get; } = new List<VoiceChannelItem>();
        // The system-sound capture; null when system sound is not recorded.
        public WasapiLoopbackCapture AudioProvider { get; private set; }
        // The file the current part is written to.
        public string CurrentFilePath { get; private set; }

        public event Action<float> AudioSoundWaveChanged;
        public event Action<float> MicSoundWaveChanged;
        public event Action<string> AudioDeviceChannelChange;

        private static bool Video => RecordingConfig.RecordMode != 2;
        private static bool SystemSound => RecordingConfig.AudioModel == 1 || RecordingConfig.AudioModel == 3;
        private static bool Mic => RecordingConfig.AudioModel >= 2;
        private bool NoSegment => !Video && micName == null;
        // Audio is encoded at one rate (-ar 48000) in every part, so parts recorded on different
        // devices join by copying.
        private static string AudioCodec => RecordingConfig.RecordFormat == "mp3" ? "libmp3lame" : "aac";

        public void Start()
        {
            lock (sync)
            {
                Directory.CreateDirectory(RecordingConfig.SavePath);
                Directory.CreateDirectory(workDir);
                CurrentFilePath = PartPath();
                if (RecordingConfig.AudioModel != 0)
                {
                    devices = new MMDeviceEnumerator();
                    devices.RegisterEndpointNotificationCallback(this);
                    levels = new Timer(_ => RaiseLevels(), null, 0, 100);
                }
                StartAudio();
                Status = RecordStatus.Recording;
                StartSegment();
                clock.Start();
                if (RecordingConfig.IsShowMouseClickOrScroll && Video) MarkClicks();
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                if (Status != RecordStatus.Recording) return;
                Status = RecordStatus.Paused;
                clock.Stop();
                StopSegment();
            }
        }

        public void Continue()
        {
            lock (sync)
            {
                if (Status != RecordStatus.Paused) return;
                Status = RecordStatus.Recording;
                StartSegment();
                clock.Start();
            }
        }

        /// <summary>
        /// Ends the recording; when it returns, CurrentFilePath is complete.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                bool started = Status == RecordStatus.Recording || Status == RecordStatus.Paused;
                Status = RecordStatus.Stoped;
                stopMarker?.Invoke();
                stopMarker = null;
                clock.Stop();
                StopSegment();
                StopAudio();
                if (started) JoinPart();
                if (devices != null)
                {
                    devices.UnregisterEndpointNotificationCallback(this);
                    devices.Dispose();
                    devices = null;
                }
                levels?.Dispose();
                levels = null;
                if (Directory.Exists(workDir)) Directory.Delete(workDir, true);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public bool ChannelIsNotListed(string path)
        {
            return ChangeVoiceList.All(i => i.FilePath != path);
        }

        public void AddChannelItem(string path, long millis)
        {
            ChangeVoiceList.Add(new VoiceChannelItem { FilePath = path, RecordMillisecond = millis });
        }

        /// <summary>
        /// Closes the current part and goes on in a new file, with the new default device.
        /// </summary>
        internal void SwitchPart(string deviceId)
        {
            lock (sync)
            {
                if (Status != RecordStatus.Recording && Status != RecordStatus.Paused) return;
                StopSegment();
                StopAudio();
                JoinPart();
                // One reading of the clock, so the listed part ends where the next one starts.
                long now = RecordMillisencond;
                AddChannelItem(CurrentFilePath, now - ChangeVoiceChannelTimes);
                ChangeVoiceChannelTimes = now;
                part++;
                CurrentFilePath = PartPath();
                StartAudio();
                if (Status == RecordStatus.Recording) StartSegment();
            }
            AudioDeviceChannelChange?.Invoke(deviceId);
        }

        // A method of its own, so Windows Forms is loaded only when clicks are marked.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkClicks()
        {
            stopMarker = ClickMarker.Start(() => Status == RecordStatus.Recording).Stop;
        }

        private string PartPath()
        {
            return Path.Combine(RecordingConfig.SavePath, RecordingConfig.SaveFileName + (part == 0 ? "" : "_" + part) + "." + RecordingConfig.RecordFormat);
        }

        private void StartSegment()
        {
            if (NoSegment) return;
            string segment = Path.Combine(workDir, $"{part}-{segments.Count}.mkv");
            segments.Add(segment);
            var started = FFmpegUtil.Start(CaptureArguments(micName, segment), true, true);
            // Its first progress line says it captures: from then on the system sound is written,
            // so the segment's sound starts with its picture.
            started.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null && (e.Data.StartsWith("frame=") || e.Data.StartsWith("size="))) capturing = started;
            };
            ffmpeg = started;
            started.BeginErrorReadLine();
        }

        private void StopSegment()
        {
            var stopping = ffmpeg;
            // The sound ends here, before ffmpeg stops capturing.
            ffmpeg = null;
            if (stopping == null) return;
            try
            {
                // "q" makes ffmpeg finish the file.
                stopping.StandardInput.WriteLine("q");
                stopping.StandardInput.Flush();
            }
            catch (IOException)
            {
                // It has ended already.
            }
            if (!stopping.WaitForExit(15000)) stopping.Kill();
            stopping.Dispose();
        }

        private void StartAudio()
        {
            if (Mic)
            {
                microphone = devices.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                // dshow knows the device by its friendly name, sometimes cut short.
                var names = FFmpegUtil.ListDevices("audio");
                micName = names.FirstOrDefault(n => microphone.FriendlyName.StartsWith(n)) ?? names.FirstOrDefault();
            }
            if (SystemSound)
            {
                speaker = devices.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                AudioProvider = new WasapiLoopbackCapture(speaker);
                sound = new WaveFileWriter(Path.Combine(workDir, $"{part}.wav"), AudioProvider.WaveFormat);
                AudioProvider.DataAvailable += (s, e) =>
                {
                    var running = ffmpeg;
                    if (Status == RecordStatus.Recording && (NoSegment || (running != null && running == capturing)))
                    {
                        sound.Write(e.Buffer, 0, e.BytesRecorded);
                    }
                };
                // Loopback hands over nothing while nothing plays; playing silence keeps the wav
                // as long as the video.
                silence = new WasapiOut(speaker, AudioClientShareMode.Shared, true, 100);
                silence.Init(new SilenceProvider(AudioProvider.WaveFormat));
                silence.Play();
                AudioProvider.StartRecording();
            }
        }

        private void StopAudio()
        {
            if (AudioProvider == null) return;
            // Disposing waits for the capture thread, so nothing is written after.
            AudioProvider.Dispose();
            AudioProvider = null;
            silence.Dispose();
            sound.Dispose();
        }

        /// <summary>
        /// Joins the part's segments and its system sound into CurrentFilePath.
        /// </summary>
        private void JoinPart()
        {
            string list = null;
            var done = segments.Where(File.Exists).ToList();
            if (done.Count > 0)
            {
                list = Path.Combine(workDir, $"{part}.txt");
                File.WriteAllLines(list, done.Select(CameraHelper.ConcatLine));
            }
            string wav = SystemSound ? Path.Combine(workDir, $"{part}.wav") : null;
            if (list != null || wav != null)
            {
                FFmpegUtil.FFmpegCombineVideo(JoinArguments(list, wav, micName != null, CurrentFilePath));
            }
            segments.Clear();
        }

        internal static string CaptureArguments(string mic, string output)
        {
            var r = RecordingConfig.RecordRect;
            int fps = RecordingConfig.FPS, mouse = RecordingConfig.IsCapureMouse ? 1 : 0;
            string args = "-y";
            if (Video)
            {
                // Compatible mode takes GDI; otherwise DXGI desktop duplication.
                args += RecordingConfig.IsCompatibleMode
                    ? $" -f gdigrab -framerate {fps} -draw_mouse {mouse} -offset_x {r.X} -offset_y {r.Y} -video_size {r.Width}x{r.Height} -i desktop"
                    : $" -f lavfi -i ddagrab=framerate={fps}:draw_mouse={mouse}:offset_x={r.X}:offset_y={r.Y}:video_size={r.Width}x{r.Height},hwdownload,format=bgra";
            }
            if (mic != null)
            {
                args += $" -thread_queue_size 1024 -f dshow -i audio=\"{mic}\" -filter:a volume={Rate(RecordingConfig.MicAmptifyRate)} -c:a {AudioCodec} -ar 48000";
            }
            if (Video)
            {
                args += $" -c:v libx264 -preset ultrafast -crf {Crf[RecordingConfig.VideoQuality]} -pix_fmt yuv420p -g {fps * 2}";
            }
            return args + $" \"{output}\"";
        }

        internal static string JoinArguments(string list, string wav, bool withMic, string output)
        {
            string args = "-y";
            if (list != null) args += $" -f concat -safe 0 -i \"{list}\"";
            if (wav == null) return args + $" -c copy \"{output}\"";
            args += $" -i \"{wav}\" -filter_complex \"[{(list == null ? 0 : 1)}:a]volume={Rate(RecordingConfig.AudioAmptifyRate)}"
                + (withMic ? "[s];[0:a][s]amix=inputs=2:duration=first" : "") + "[a]\" -map \"[a]\"";
            if (list != null && Video) args += " -map 0:v -c:v copy";
            return args + $" -c:a {AudioCodec} -ar 48000 \"{output}\"";
        }

        private static string Rate(float rate) => rate.ToString(CultureInfo.InvariantCulture);

        private void RaiseLevels()
        {
            if (Status != RecordStatus.Recording) return;
            try
            {
                var s = speaker;
                var m = microphone;
                if (s != null) AudioSoundWaveChanged?.Invoke(s.AudioMeterInformation.MasterPeakValue);
                if (m != null) MicSoundWaveChanged?.Invoke(m.AudioMeterInformation.MasterPeakValue);
            }
            catch (COMException)
            {
                // The device went away; the part switch picks the new one.
            }
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Windows reports each role; the multimedia one is the device recorded.
            if (role == Role.Multimedia && (flow == DataFlow.Render ? SystemSound : Mic))
            {
                Task.Run(() => SwitchPart(defaultDeviceId));
            }
        }

        void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState newState) { }

        void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId) { }

        void IMMNotificationClient.OnDeviceRemoved(string deviceId) { }

        void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }
    }
}
