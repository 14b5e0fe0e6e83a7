/*
 * Plain enum of the three playback states: Play, Pause and Stop.
 */
namespace ScreenRecorderLeClient.ViewModels.VideoEditing
{
    public enum VideoState
    {
        Play,
        Pause,
        Stop
    }
}
