/*
 * Modal message box that shows one text and closes with true when OK is pressed.
 */
using System.Windows;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// Message box shown over its owner window.
    /// </summary>
    public partial class MesgBox : Window
    {
        public MesgBox(string message)
        {
            InitializeComponent();
            tbMessage.Text = message;
        }

        public static bool? ShowDialog(string message, Window owner)
        {
            // Owner places the box over that window; true means OK, any other result means it was
            // closed another way.
            return new MesgBox(message) { Owner = owner }.ShowDialog();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and ends ShowDialog.
            DialogResult = true;
        }
    }
}
