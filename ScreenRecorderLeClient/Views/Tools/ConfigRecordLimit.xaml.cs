using System.Windows.Controls;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// Dialog content shown in the main window; its view model comes from the locator.
    /// </summary>
    public partial class ConfigRecordLimit : UserControl
    {
        public ConfigRecordLimit()
        {
            InitializeComponent();
        }
    }
}
