namespace ScreenRecorderPlus.Core.Record
{
    /// <summary>
    /// One finished part of a recording that an audio-device change split.
    /// </summary>
    public class VoiceChannelItem
    {
        public string FilePath { get; set; }
        public long RecordMillisecond { get; set; }
    }
}
