using System;
using System.Windows;
using System.Windows.Interop;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderLeClient.Classes
{
    public static class Win32Helper
    {
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_LAYERED = 0x80000;

        /// <summary>
        /// Lets mouse clicks pass through the window to what lies below it.
        /// </summary>
        public static void SetWindowExTransparent(IntPtr hwnd)
        {
            User32.SetWindowLong(hwnd, User32.GWL_EXSTYLE,
                (IntPtr)((long)User32.GetWindowLong(hwnd, User32.GWL_EXSTYLE) | WS_EX_TRANSPARENT | WS_EX_LAYERED));
        }

        /// <summary>
        /// Shows the window, restores it from minimized or the tray, and brings it to the front.
        /// </summary>
        public static void SetWindowUp(Window w)
        {
            w.Show();
            if (w.WindowState == WindowState.Minimized)
            {
                w.WindowState = WindowState.Normal;
            }
            w.Activate();
            User32.SetForegroundWindow(new WindowInteropHelper(w).Handle);
        }
    }
}
