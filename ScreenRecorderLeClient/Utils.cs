using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.EasyPay;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace ScreenRecorderLeClient
{
    /// <summary>
    /// Helpers the windows and view models share. It sits in the root namespace so that every
    /// caller finds it before the core library's own Utils.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Bytes one hour of recording takes on disk, for the expected-time estimate (about 2.3
        /// Mbit/s, a screen recording at the default quality).
        /// </summary>
        private const double BytesPerHour = 1024d * 1024 * 1024;

        /// <summary>
        /// Saves the whole virtual screen as a PNG in today's recordings folder, where the media
        /// library lists it as an image.
        /// </summary>
        public static void DoScreenShots()
        {
            string dir = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));
            Directory.CreateDirectory(dir);
            Rectangle bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
            using (var bmp = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bmp.Save(Path.Combine(dir, DateTime.Now.ToString("HH-mm-ss") + ".png"), ImageFormat.Png);
            }
        }

        /// <summary>
        /// Screen pixels per WPF unit, e.g. 1.25 at 120 DPI.
        /// </summary>
        public static double DpiRatio()
        {
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return g.DpiX / 96d;
            }
        }

        /// <summary>
        /// Free space of the drive in GB with one decimal, e.g. "12.5".
        /// </summary>
        public static string GetHardDiskSpace(string driveRoot)
        {
            return (new DriveInfo(driveRoot).AvailableFreeSpace / (1024d * 1024 * 1024)).ToString("0.0");
        }

        /// <summary>
        /// Hours of recording the free space of the drive holds, with one decimal.
        /// </summary>
        public static string GetExpectedTime(string driveRoot)
        {
            return (new DriveInfo(driveRoot).AvailableFreeSpace / BytesPerHour).ToString("0.0");
        }

        /// <summary>
        /// QR code of the text, each module drawn with the given number of pixels.
        /// </summary>
        public static Bitmap JalsatecCode(string text, int pixelsPerModule)
        {
            return EasyPayHelper.TransCode(text, pixelsPerModule, -1);
        }

        public static bool IsMailFormat(string s)
        {
            return Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Posts the feedback as a form to the address in App.config ("FeedbackUrl") and returns
        /// "200", the answer FeedbackWindow takes as sent, once the server took it.
        /// </summary>
        public static string SendFeedBack2Server(string feedback, string contact, string appName, string edition)
        {
            using (var client = new WebClient())
            {
                client.UploadValues(ConfigurationManager.AppSettings["FeedbackUrl"], new NameValueCollection
                {
                    { "feedback", feedback },
                    { "contact", contact },
                    { "appName", appName },
                    { "edition", edition }
                });
                // UploadValues throws for any status other than 2xx.
                return "200";
            }
        }
    }
}
