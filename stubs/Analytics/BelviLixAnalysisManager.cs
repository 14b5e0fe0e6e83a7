// Stand-in for the BelviLixAnalysisUnite analytics SDK: events go to the local log.
using System;
using System.Collections.Generic;
using BelviLixAnalysisUnite.MsgModels;
using BelviLixAnalysisUnite.Utils;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

namespace BelviLixAnalysisUnite
{
    public static class BelviLixAnalysisManager
    {
        // User properties attached to every later event.
        private static readonly Dictionary<string, string> UserInfo = new Dictionary<string, string>();

        public static void ReportAppLaunch(string packageName, string version, DataServicesPlatform platform,
            DateTime installTime, DateTime updateTime, string folderName, bool isVip, bool flag)
        {
            Write("AppLaunch", $"{packageName} {version} {platform} installed={installTime:s} updated={updateTime:s} folder={folderName} vip={isVip} {flag}");
        }

        public static void AddUserInfoKeyValue(string key, string value)
        {
            lock (UserInfo) UserInfo[key] = value;
        }

        /// <summary>Unhandled exceptions are logged from here on.</summary>
        public static void RegisterThrowExceptionToGA(string trackingId, string appName)
        {
            Write("RegisterException", $"{trackingId} {appName}");
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Write("Exception", e.ExceptionObject?.ToString());
        }

        public static void ReportPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit,
            string channel, string orderNo, bool success, string source)
        {
            Write("Purchase", $"category={(int)category} amount={amount}{unit} channel={channel} order={orderNo} success={success} source={source}");
        }

        public static void ReportCustomEvent(string eventName, List<KeyValuePair<string, object>> values) =>
            Write(eventName, EventLog.Join(values));

        public static void NotifyVipChanged(bool isVip) => Write("VipChanged", isVip.ToString());

        public static void ReportPageLoad(string page) => Write("PageLoad", page);

        private static void Write(string eventName, string detail)
        {
            string user;
            lock (UserInfo) user = string.Join(",", UserInfo);
            EventLog.Write("BelviLix", eventName, user.Length == 0 ? detail : detail + " user=" + user);
        }
    }
}

namespace BelviLixAnalysisUnite.MsgModels
{
    public class PurchaseEventParamModel
    {
        /// <summary>The billing service passes the category as a number.</summary>
        public enum PurchaseCategory { }
    }
}
