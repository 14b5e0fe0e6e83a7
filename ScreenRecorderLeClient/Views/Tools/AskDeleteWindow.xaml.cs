using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// AskDeleteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AskDeleteWindow
    {
        public AskDeleteWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 关闭当前窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close icon counts as cancel, the same as the cancel button. Setting DialogResult
            // also closes the dialog.
            DialogResult = false;
        }

        /// <summary>
        /// 删除操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // True tells the caller to go ahead with the delete.
            DialogResult = true;
        }

        /// <summary>
        /// 取消操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

    }
}
