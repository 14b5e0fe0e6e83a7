using System.Windows;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// Transparent layer over the screen to draw on while recording.
    /// </summary>
    public partial class DrawingBoard : Window
    {
        public DrawingBoard()
        {
            InitializeComponent();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            inkBoard.Strokes.Clear();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
