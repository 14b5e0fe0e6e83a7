using NAudio.CoreAudioApi;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class AudioHelper
    {
        /// <summary>
        /// True when a microphone (an active capture device) is present.
        /// </summary>
        public static bool HasAudioEquipment()
        {
            using (var devices = new MMDeviceEnumerator())
            {
                return devices.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).Count > 0;
            }
        }
    }
}
