using System;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class DxgiHelper
    {
        /// <summary>
        /// DXGI desktop duplication, which ffmpeg's ddagrab uses, came with Windows 8 (6.2).
        /// </summary>
        public static bool IsSupportDxgi()
        {
            return Environment.OSVersion.Version >= new Version(6, 2);
        }
    }
}
