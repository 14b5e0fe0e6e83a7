// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
using System;
using System.IO;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

namespace ScreenRecorderPlus.EasyPay.Configs;

/// <summary>Channel, user and order state shared by the app and the billing service.</summary>
public static class PaymentConfig
{
    /// <summary>This library's data sits with the app's settings under Documents\ScreenRecorder.</summary>
    internal static readonly string DataFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ScreenRecorder", "EasyPay");

    public static PayServicesPlatform ServicesPlatform { get; set; }
    public static bool IsTorlavexService { get; set; }

    public static string PACKAGE_NAME = "ScreenRecorderLeClient";
    public static string TorlaVexFolderName = "ScreenRecorder";

    /// <summary>No payment server answers here, so an order request fails and nothing is charged.</summary>
    public static string CreatePaymentUrl = "http://localhost/easypay/createPayment";

    public static string Lantanex_ChannelName => ServicesPlatform.ToString();
    public static string OrderNumber;
    public static string SelectedPayment = "wechat";
    public static TimeSpan TimeRemaining;

    /// <summary>The signed-in user, null when signed out.</summary>
    public static NPUserInfo NPUser;

    /// <summary>
    /// Created on first use; the app takes its creation time as the install date.
    /// </summary>
    public static string newConfigPath
    {
        get
        {
            string path = Path.Combine(DataFolder, "newConfig.txt");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(path, "");
            }
            return path;
        }
    }
}
