// Stand-in for the HandyControl library: a tray icon declared in XAML, wrapping the Windows Forms
// NotifyIcon.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace HandyControl.Controls
{
    /// <summary>
    /// Shows the program's icon in the notification area from creation until Dispose. A right
    /// click opens ContextMenu at the pointer; a double click raises MouseDoubleClick.
    /// </summary>
    public class NotifyIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        private readonly Forms.NotifyIcon icon = new Forms.NotifyIcon();

        public NotifyIcon()
        {
            string exe = Assembly.GetEntryAssembly()?.Location;
            icon.Icon = string.IsNullOrEmpty(exe) ? SystemIcons.Application : Icon.ExtractAssociatedIcon(exe);
            icon.MouseDoubleClick += (s, e) => RaiseEvent(new RoutedEventArgs(MouseDoubleClickEvent, this));
            icon.MouseUp += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right) OpenContextMenu();
            };
            icon.Visible = true;
        }

        public string Text
        {
            get => icon.Text;
            set => icon.Text = value;
        }

        public event RoutedEventHandler MouseDoubleClick
        {
            add => AddHandler(MouseDoubleClickEvent, value);
            remove => RemoveHandler(MouseDoubleClickEvent, value);
        }

        private void OpenContextMenu()
        {
            if (ContextMenu == null) return;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // A menu opened from the tray closes on an outside click only when its window is in front.
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source) SetForegroundWindow(source.Handle);
        }

        public void Dispose()
        {
            icon.Visible = false;
            icon.Dispose();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
