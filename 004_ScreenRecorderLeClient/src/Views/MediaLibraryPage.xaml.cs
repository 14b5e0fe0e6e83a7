using System.Windows.Controls;

namespace ScreenRecorderLeClient.Views
{
    /// <summary>
    /// The main window's list of recordings, screenshots and found files.
    /// </summary>
    public partial class MediaLibraryPage : UserControl
    {
        public MediaLibraryPage()
        {
            InitializeComponent();
        }
    }
}
