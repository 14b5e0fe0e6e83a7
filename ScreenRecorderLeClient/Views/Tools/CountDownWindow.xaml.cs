/*
 * Shows a three-second countdown in a window that lets mouse input pass through it. Once loaded, a
 * one-second timer writes the current count into the ring and text block on each tick, then
 * decrements it; the tick after the count reaches zero stops the timer and closes the window.
 */
using HandyControl.Tools;
using HandyControl.Tools.Extension;
using ScreenRecorderLeClient.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScreenRecorderLeClient.Views.Tools
{
    public partial class CountDownWindow : Window
    {
        /// <summary>
        /// Seconds still to show; the ticks display 3, 2, 1, and the fourth tick, about four
        /// seconds after start, closes the window.
        /// </summary>
        private int countSecond = 3;
        private System.Windows.Threading.DispatcherTimer disTimer = new System.Windows.Threading.DispatcherTimer();
        public CountDownWindow()
        {
            InitializeComponent();
            this.Loaded += CountDownWindow_Loaded;
        }

        private void CountDownWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only after loading, so the transparent extended style is
            // applied here rather than in the constructor.
            Win32Helper.SetWindowExTransparent(new WindowInteropHelper(this).Handle);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.disTimer.Tick += this.disTimer_Tick;
            this.disTimer.Interval = new TimeSpan(0, 0, 1);
            this.disTimer.Start();
        }

        private void disTimer_Tick(object sender, EventArgs e)
        {
            // Checked before display, so zero is never shown; stopping first keeps the timer from
            // ticking again after Close.
            if (this.countSecond == 0)
            {
                this.disTimer.Stop();
                this.Close();
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                countDownRing.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FDECEA"));
                this.countDownRing.IsPlaying = true;
                this.tbNum.Text = this.countSecond.ToString();
            });
            this.countSecond--;
        }
    }
}
