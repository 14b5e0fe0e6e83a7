/*
 * Shows a survey toast that slides in from the right edge of the work area, stays for ten seconds,
 * then slides out and closes. Loaded runs the slide-in, and its completion starts the close timer.
 * The timer tick and the close image both call Stop, which runs the slide-out and closes the
 * window when it finishes. Mouse hover pauses the timer, and a SizeChanged handler keeps the
 * window's bottom on the work area's bottom.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// SatisfactionSurveyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SatisfactionSurveyWindow : Window
    {
        /// <summary>
        /// Null until the slide-in finishes, so Stop and the mouse overrides check for null.
        /// </summary>
        private DispatcherTimer timer;
        public SatisfactionSurveyWindow()
        {
            InitializeComponent();

            //SizeChanged事件非常重要，主要实现屏幕嵌入功能，最好不要删除它，否则无法实现嵌入功能
            this.SizeChanged += (o, e) =>
            {
                // Keeps the window resting on the work area's bottom. A bottom of 1040 and a
                // height of 200 give Top 840.
                this.Top = SystemParameters.WorkArea.Bottom - this.ActualHeight;
            };

        }

        /// <summary>
        /// 点击关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Stop();
        }

        /// <summary>
        /// 点击“非常满意”
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgGood_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 点击“需要改进”
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgBad_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region 嵌入屏幕
        /// <summary>
        /// 窗口加载完成事件
        /// 设置嵌入屏幕动画效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Animates Left from the work-area width to the work area's right edge minus the
            // window width. With 1920 and 300, Left moves from 1920 to 1620 in 300 ms. HoldEnd
            // keeps the final value afterwards.
            var animation = new DoubleAnimation
            {
                From = SystemParameters.WorkArea.Width,
                To = SystemParameters.WorkArea.Right - this.ActualWidth,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseInOut,
                },
                FillBehavior = FillBehavior.HoldEnd
            };
            // The countdown begins only once the window is fully in view.
            animation.Completed += (a, b) =>
            {
                this.StartCloseTimer();
            };
            this.BeginAnimation(Window.LeftProperty, animation, HandoffBehavior.Compose);
        }
        /// <summary>
        /// 10秒后自动关闭窗口
        /// </summary>
        private void StartCloseTimer()
        {
            // Each call makes a new timer. Stop unhooks the handler from whichever timer is
            // current.
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromSeconds(10);
            this.timer.Tick += this.TimerTick;
            this.timer.Start();
        }
        /// <summary>
        /// 计时器事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerTick(object sender, EventArgs e)
        {
            Stop();
        }
        /// <summary>
        /// 停止并且进行动画结束移屏动画
        /// </summary>
        private void Stop()
        {
            // Closing before the slide-in ends finds no timer and goes straight to the slide-out.
            if (this.timer != null)
            {
                this.timer.Stop();
                // Unhooking keeps a later tick from starting a second slide-out.
                this.timer.Tick -= TimerTick;
            }
            // The reverse of the slide-in. FillBehavior.Stop releases Left after the animation,
            // but the window is closed in Completed by then.
            var animation = new DoubleAnimation
            {
                From = SystemParameters.WorkArea.Right - this.ActualWidth,
                To = SystemParameters.WorkArea.Width,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseInOut,
                },
                FillBehavior = FillBehavior.Stop
            };
            animation.Completed += this.Doubleanimation_Completed;
            this.BeginAnimation(Window.LeftProperty, animation, HandoffBehavior.Compose);
        }
        /// <summary>
        /// 动画完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Doubleanimation_Completed(object sender, EventArgs e)
        {
            this.Close();
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Hovering pauses the countdown. Restarting the DispatcherTimer on leave gives a fresh
            // ten-second wait.
            this.timer?.Stop();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.timer?.Start();
        }

        #endregion

    }
}
