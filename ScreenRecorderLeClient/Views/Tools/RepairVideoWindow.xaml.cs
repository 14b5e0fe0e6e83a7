using System.Windows;
using ScreenRecorderLeClient.ViewModels;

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
            // The view model sets its result once the repair has run and its outcome was shown.
            var repair = (RepairWindowViewModel)DataContext;
            repair.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(repair.DialogResult)) DialogResult = repair.DialogResult; };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button only closes the dialog and sets no result.
            this.Close();
        }
    }
}
