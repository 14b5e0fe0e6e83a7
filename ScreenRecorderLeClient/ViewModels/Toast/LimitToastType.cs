namespace ScreenRecorderLeClient.ViewModels.Toast
{
    /// <summary>
    /// Which prompt LimitToastViewModel shows: the save limit after a long recording (the
    /// default), the sign-in prompt before recording, or the leftover temp files.
    /// </summary>
    public enum LimitToastType
    {
        LimitDefault,
        LimitStart,
        limitHaseFile
    }
}
