using System.Windows.Controls;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// Dialog content offering the single-save and monthly products; its view model comes from
    /// the locator.
    /// </summary>
    public partial class BuyOnceControl : UserControl
    {
        public BuyOnceControl()
        {
            InitializeComponent();
        }
    }
}
