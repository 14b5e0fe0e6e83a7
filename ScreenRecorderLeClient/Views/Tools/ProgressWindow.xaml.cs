using System.Windows;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// Shown while a stopped recording is being written.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
