using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// CustomerHelperWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerHelperWindow
    {
        public CustomerHelperWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            // Calls the parameterless Window.Close, not this handler, because overload resolution
            // picks the method with no arguments.
            Close();
        }
    }
}
