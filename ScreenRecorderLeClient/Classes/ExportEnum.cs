namespace ScreenRecorderLeClient.Classes
{
    /// <summary>
    /// What an export writes: the chosen part of the video, or the whole edited video.
    /// </summary>
    public enum ExportEnum
    {
        Part,
        Whole
    }
}
