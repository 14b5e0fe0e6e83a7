using System.Windows;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// RepairVideoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RepairVideoWindow : Window
    {
        public RepairVideoWindow()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button only closes the dialog and sets no result.
            this.Close();
        }
    }
}
