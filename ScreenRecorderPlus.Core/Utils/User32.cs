/*
 * Holds user32 declarations for window styles, showing and focusing windows, global hotkeys and
 * low-level mouse hooks. The window-long wrappers pick the 32-bit or 64-bit entry point from the
 * pointer size.
 */
using System;
using System.Runtime.InteropServices;

namespace ScreenRecorderPlus.Core.Utils
{
    public static class User32
    {
        /// <summary>
        /// Index that GetWindowLong and SetWindowLong take to read or write the extended window
        /// style, where WS_EX_TOOLWINDOW is one flag bit.
        /// </summary>
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TOOLWINDOW = 0x80;
        /// <summary>
        /// Show command for ShowWindowAsync.
        /// </summary>
        public const int SwNormal = 1;
        /// <summary>
        /// WM_HOTKEY is the message a window gets for a key registered with RegisterHotKey;
        /// WH_MOUSE_LL is the SetWindowsHookEx id for the low-level mouse hook.
        /// </summary>
        internal const int WM_HOTKEY = 0x0312;
        internal const int WH_MOUSE_LL = 14;

        // A 64-bit process must use the Ptr entry points.
        public static IntPtr GetWindowLong(IntPtr hWnd, int index) =>
            IntPtr.Size == 8 ? GetWindowLongPtr(hWnd, index) : GetWindowLong32(hWnd, index);

        /// <summary>
        /// Returns the previous value, split by IntPtr.Size like GetWindowLong.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int index, IntPtr value) =>
            IntPtr.Size == 8 ? SetWindowLongPtr(hWnd, index, value) : SetWindowLong32(hWnd, index, value);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, int key);

        [DllImport("user32.dll")]
        internal static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// The delegate passed to SetWindowsHookEx must stay referenced until UnhookWindowsHookEx,
        /// or the garbage collector can free it while Windows still calls it.
        /// </summary>
        internal delegate IntPtr HookProc(int code, IntPtr message, IntPtr data);

        [DllImport("user32.dll")]
        internal static extern IntPtr SetWindowsHookEx(int hookId, HookProc proc, IntPtr module, int threadId);

        [DllImport("user32.dll")]
        internal static extern bool UnhookWindowsHookEx(IntPtr hook);

        /// <summary>
        /// A hook procedure returns this call's result so that later hooks still see the event.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr message, IntPtr data);

        /// <summary>
        /// A 32-bit user32 exports only the W functions, not the Ptr ones, so both pairs are
        /// declared.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern IntPtr SetWindowLong32(IntPtr hWnd, int index, IntPtr value);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr value);
    }
}
