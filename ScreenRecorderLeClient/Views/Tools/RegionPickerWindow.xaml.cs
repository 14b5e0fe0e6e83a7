/*
 * Shows a movable, resizable frame window that the user places over the screen to choose the area
 * to record. GetRectangle reports the area inside the frame's 4-unit border. StartRecordRegion
 * hides the hint and drops the resize grip while recording, and EndRecordRegion puts both back. On
 * load the window gets the tool-window extended style, and each move is clamped so the frame stays
 * within the virtual screen's width and height.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ScreenRecorderPlus.Core.Utils;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Size = System.Drawing.Size;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// RegionPickerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegionPickerWindow : Window
    {
        public RegionPickerWindow()
        {
            this.InitializeComponent();
        }

        public System.Drawing.Rectangle GetRectangle()
        {
            // Ceiling on the position and floor on the size keep the result inside the frame. For
            // example, Left 100.3 and Width 300.7 give X = 101 + 4 = 105 and Width = 300 - 8 =
            // 292.
            return new System.Drawing.Rectangle()
            {
                // 偏移 4，去除边框
                X = (int)Math.Ceiling(this.Left) + 4,
                Y = (int)Math.Ceiling(this.Top) + 4,
                Width = (int)Math.Floor(this.Width) - 8,
                Height = (int)Math.Floor(this.Height) - 8
            };
        }

        /// <summary>
        /// 开始录制，隐藏提示文本
        /// </summary>
        public void StartRecordRegion()
        {
            spHint.Visibility = Visibility.Hidden;
            // The grip is drawn inside the recorded rectangle.
            ResizeMode = ResizeMode.CanResize;
        }

        public void EndRecordRegion()
        {
            spHint.Visibility = Visibility.Visible;
            // Restores the grip that StartRecordRegion removed, so the frame can be resized again
            // between recordings.
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 刷新窗口，用来解决部分窗口不移动问题；
            // 实质是更新win7os里边viewport3D对象，解决镜像绘制不正确问题
            if (e.ChangedButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Saves the current mode so it can be restored after the forced NoResize pass,
                // which makes two layout updates happen.
                ResizeMode resizeMode = ResizeMode;
                if (ResizeMode != ResizeMode.NoResize)
                {
                    ResizeMode = ResizeMode.NoResize;
                }

                UpdateLayout();

                if (ResizeMode != resizeMode)
                {
                    ResizeMode = resizeMode;
                }

                UpdateLayout();
            }

            // Focus is taken on any mouse button, not only on the left-button path above.
            this.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(this);
            // The native handle exists only once the window is created, which is why this runs in
            // Loaded. OR-ing the flag keeps the existing extended-style bits.
            int exStyle = (int) User32.GetWindowLong(wih.Handle, User32.GWL_EXSTYLE);

            exStyle |= User32.WS_EX_TOOLWINDOW;
            User32.SetWindowLong(wih.Handle, User32.GWL_EXSTYLE, (IntPtr)exStyle);
        }

        /// <summary>
        /// 窗口拖拽事件
        /// </summary>
        private void Drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 支持拖动
            try
            {
                // 鼠标拖动窗口
               DragMove();
            }
            catch (Exception)
            {
                
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // 不允许超出左右边界
            if (this.Left < 0)
            {
                this.Left = 0;
            }
            // 不允许超出上下边界
            if (this.Top < 0)
            {
                this.Top = 0;
            }

            // 不允许超出左右边界
            if (this.Left + Width > System.Windows.Forms.SystemInformation.VirtualScreen.Width)
            {
                if (System.Windows.Forms.SystemInformation.VirtualScreen.Width < Width)
                {
                    Width = System.Windows.Forms.SystemInformation.VirtualScreen.Width;
                }
                // With a screen width of 1920, Width 400 and Left 1700, the right edge is at 2100,
                // so Left becomes 1520. A width of 2000 is first cut to 1920, which gives Left 0.
                this.Left = System.Windows.Forms.SystemInformation.VirtualScreen.Width - Width;
            }
            // 不允许超出上下边界
            if (this.Top + Height > System.Windows.Forms.SystemInformation.VirtualScreen.Height)
            {
                // A frame taller than the screen area is shrunk the same way, so Top never goes
                // below 0 and back.
                if (System.Windows.Forms.SystemInformation.VirtualScreen.Height < Height)
                {
                    Height = System.Windows.Forms.SystemInformation.VirtualScreen.Height;
                }
                this.Top = System.Windows.Forms.SystemInformation.VirtualScreen.Height - Height;
            }

            // Keeps keyboard focus on the frame after a drag or a clamp.
            this.Focus();
        }
    }
}
