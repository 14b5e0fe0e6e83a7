/*
 * Two enums: the stages of a recording and the kinds of media file.
 */
namespace ScreenRecorderPlus.Core.Classes
{
    public enum RecordStatus
    {
        Nonstart,
        Ready,
        Recording,
        Paused,
        Stoped
    }

    public enum MediaFileType
    {
        Video,
        Audio,
        Image
    }
}
