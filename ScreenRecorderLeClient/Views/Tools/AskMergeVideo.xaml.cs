/*
 * Modal yes/no dialog that reports the choice only through DialogResult; the editor window closes
 * itself when it reads true and stays open on false.
 */
using System.Windows;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// AskMergeVideo.xaml 的交互逻辑
    /// </summary>
    public partial class AskMergeVideo
    {
        public AskMergeVideo()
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
            // Setting DialogResult on a window opened with ShowDialog also closes it, so no Close
            // call is needed.
            DialogResult = true;
        }

        private void ContinueEditing_Click(object sender, RoutedEventArgs e)
        {
            // False also closes the dialog, and the caller then keeps the editor open.
            DialogResult = false;
        }
    }
}
