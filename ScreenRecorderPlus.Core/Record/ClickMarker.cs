using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Record
{
    /// <summary>
    /// Shows each mouse click and wheel turn at the pointer for a moment, in a topmost window that
    /// takes neither clicks nor focus, so the screen capture records it. The low-level mouse hook
    /// and the window run on a thread of their own: a busy UI thread would hold up every mouse
    /// move of the system.
    /// </summary>
    internal sealed class ClickMarker : Form
    {
        private const int WS_EX_TRANSPARENT = 0x20, WS_EX_NOACTIVATE = 0x8000000;
        // The left, right and middle button going down, and the two wheels.
        private static readonly int[] Marked = { 0x201, 0x204, 0x207, 0x20A, 0x20E };

        private readonly Func<bool> recording;
        // Held here so the collector keeps the delegate the hook calls.
        private readonly User32.HookProc proc;
        private readonly System.Windows.Forms.Timer hideTimer = new System.Windows.Forms.Timer { Interval = 400 };
        private IntPtr hook;

        private ClickMarker(Func<bool> recording)
        {
            this.recording = recording;
            proc = OnMouse;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Size = new Size(40, 40);
            // Only the ring is drawn; the rest of the window is see-through.
            BackColor = TransparencyKey = Color.Magenta;
            hideTimer.Tick += (s, e) =>
            {
                hideTimer.Stop();
                Hide();
            };
        }

        /// <summary>
        /// Starts the marker; it marks clicks and scrolls while recording() is true.
        /// </summary>
        public static ClickMarker Start(Func<bool> recording)
        {
            ClickMarker marker = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    marker = new ClickMarker(recording);
                    marker.CreateHandle();
                    marker.hook = User32.SetWindowsHookEx(User32.WH_MOUSE_LL, marker.proc, Marshal.GetHINSTANCE(typeof(ClickMarker).Module), 0);
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            return marker;
        }

        /// <summary>
        /// Removes the hook and the window, and ends their thread.
        /// </summary>
        public void Stop()
        {
            BeginInvoke(new Action(() =>
            {
                User32.UnhookWindowsHookEx(hook);
                Dispose();
                Application.ExitThread();
            }));
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                var p = base.CreateParams;
                p.ExStyle |= WS_EX_TRANSPARENT | User32.WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
                return p;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var pen = new Pen(Color.Gold, 4))
            {
                e.Graphics.DrawEllipse(pen, 4, 4, Width - 9, Height - 9);
            }
        }

        private IntPtr OnMouse(int code, IntPtr message, IntPtr data)
        {
            if (code >= 0 && Array.IndexOf(Marked, (int)message) >= 0 && recording())
            {
                var pointer = Cursor.Position;
                Location = new Point(pointer.X - Width / 2, pointer.Y - Height / 2);
                Show();
                hideTimer.Stop();
                hideTimer.Start();
            }
            return User32.CallNextHookEx(hook, code, message, data);
        }
    }
}
