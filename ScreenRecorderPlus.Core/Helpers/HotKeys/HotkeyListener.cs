using System;
using System.Windows.Interop;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Helpers.HotKeys
{
    /// <summary>
    /// Hotkeys are registered to one hidden window, made on the UI thread at first use; its
    /// WM_HOTKEY messages are raised to every listener with the hotkey's Id.
    /// </summary>
    public class HotkeyListener
    {
        private static HwndSource window;
        private static event Action<int> Received;

        public event Action<int> HotkeyReceived
        {
            add => Received += value;
            remove => Received -= value;
        }

        internal static IntPtr Handle
        {
            get
            {
                if (window == null)
                {
                    // No WS_VISIBLE: the window is never shown.
                    window = new HwndSource(new HwndSourceParameters("HotkeyListener") { WindowStyle = 0 });
                    window.AddHook(WndProc);
                }
                return window.Handle;
            }
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == User32.WM_HOTKEY)
            {
                Received?.Invoke(wParam.ToInt32());
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
