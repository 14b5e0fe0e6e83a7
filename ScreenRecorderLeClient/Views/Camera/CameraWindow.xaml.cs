using System.Diagnostics;
using System.Windows;

namespace ScreenRecorderLeClient.Views.Camera
{
    /// <summary>
    /// Stays on top while the camera (Windows' Camera app, which CameraHelper opens) is on;
    /// closing it turns the camera off again.
    /// </summary>
    public partial class CameraWindow : Window
    {
        public CameraWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            foreach (var camera in Process.GetProcessesByName("WindowsCamera"))
            {
                camera.Kill();
            }
        }
    }
}
