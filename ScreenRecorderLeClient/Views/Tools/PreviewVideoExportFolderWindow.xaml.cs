using System.Windows;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// Shown after an export: true ends the editing, false goes back to it.
    /// </summary>
    public partial class PreviewVideoExportFolderWindow : Window
    {
        public PreviewVideoExportFolderWindow()
        {
            InitializeComponent();
        }

        private void Finish_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
