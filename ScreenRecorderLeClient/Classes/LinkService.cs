using System.Diagnostics;

namespace ScreenRecorderLeClient.Classes
{
    public class LinkService
    {
        /// <summary>
        /// Opens the address in the default browser.
        /// </summary>
        public void Link(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
