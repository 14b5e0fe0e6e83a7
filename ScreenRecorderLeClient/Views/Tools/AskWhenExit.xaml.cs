using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// AskWhenExit.xaml 的交互逻辑
    /// </summary>
    public partial class AskWhenExit
    {
        public AskWhenExit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // True confirms that the caller should exit.
            DialogResult = true;
        }

        private void Minimum_Click(object sender, RoutedEventArgs e)
        {
            // The caller gets false here and from the close icon, so it cannot tell the two apart.
            DialogResult = false;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
        }
    }
}
