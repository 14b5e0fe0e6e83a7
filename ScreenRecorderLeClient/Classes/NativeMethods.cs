/*
 * Declares user32 calls for reading an icon's bitmaps and hotspot and for building a new icon from
 * an IconInfo, whose handle comes back wrapped in SafeIconHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace ScreenRecorderLeClient.Classes
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetIconInfo(IntPtr hIcon, out IconInfo pIconInfo);

        [DllImport("user32.dll")]
        public static extern SafeIconHandle CreateIconIndirect(ref IconInfo icon);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }

    /// <summary>
    /// ICONINFO of user32.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IconInfo
    {
        /// <summary>
        /// A 4-byte Win32 BOOL: true marks an icon, false a cursor, for which the hotspot applies.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool fIcon;
        public uint xHotspot;
        public uint yHotspot;
        public IntPtr hbmMask;
        public IntPtr hbmColor;
    }
}
