/*
 * Shows a hint text popup that a one-second DispatcherTimer, started when the window loads, closes
 * after a short countdown.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ScreenRecorderLeClient.Views.Tools
{
    public partial class PromptPopup : Window
    {
        /// <summary>
        /// Ticks left before closing. Starting at 1, the first tick lowers it to 0 and the second
        /// tick closes the window, so the popup stays about two seconds.
        /// </summary>
        private int countSecond = 1;
        DispatcherTimer disTimer = new DispatcherTimer();
        public PromptPopup(string hintContent)
        {
            InitializeComponent();
            tbHint.Text = hintContent;
        }
        /// <summary>
        /// 窗口加载初始化时间轴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            disTimer.Tick += disTimer_Tick;//初始化timer 添加 进入tick中
            disTimer.Interval = new TimeSpan(0, 0, 1);//运行间隔设为1s
            disTimer.Start(); //开始时间轴
        }
        /// <summary>
        /// 每过1s进入一次该方法
        /// </summary>
        private void disTimer_Tick(object sender, EventArgs e)
        {
            if (countSecond == 0) //计数归零时关闭弹出窗口并且停止计时
            {
                // Stopping before closing keeps the timer from ticking on a closed window.
                disTimer.Stop(); //移除时间轴
                Close();//关闭弹窗
                return;
            }
            countSecond--;
        }

    }
}
