using ScreenRecorderLeClient.Classes.NetPowHelp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace ScreenRecorderLeClient.Classes.ABTest.SemData
{
    /// <summary>
    /// Conversion-reporting credentials. The config file the A/B download brings holds them per
    /// landing page ("BDConfig" tokens, "QH360Config" sign and secret), and the installer's click
    /// data tells which landing page the user came from.
    /// </summary>
    public static class SemHelp
    {
        public static string config_token;

        public static string config_sign;

        public static string config_secret;

        /// <summary>
        /// The downloaded config file; null until it has been read.
        /// </summary>
        public static Dictionary<string, object> config_dic;

        /// <summary>
        /// The installer's click data (source.vid).
        /// </summary>
        public static Dictionary<string, object> SemDic;

        /// <summary>
        /// Reads the installer's click data and picks the credentials for its landing page.
        /// </summary>
        public static void GetLocationAccountData()
        {
            string vid = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RecorderInstaller", "source.vid");
            if (File.Exists(vid))
            {
                SemDic = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(vid));
            }
            NetPowAnalysisHelp.SetTokenOrSign();
        }

        /// <summary>
        /// Reads the config file once the A/B download has written it; config_dic stays null while
        /// it is missing, so the caller tries again.
        /// </summary>
        public static void CompletDownConfigFile()
        {
            if (File.Exists(ABTest.locationPath))
            {
                config_dic = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(ABTest.locationPath));
                GetLocationAccountData();
            }
        }
    }
}
