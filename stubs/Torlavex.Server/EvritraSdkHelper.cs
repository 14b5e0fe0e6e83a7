// Stand-in for the vendor's client SDK. It shows no login window: LoginAsync signs in the vendor
// account set with SetTestAccount, else the Windows user's name, and the session lasts until
// LogoutAsync or the end of the process.
using System;
using System.Threading.Tasks;
using Torlavex.EvritraApi;
using Torlavex.EvritraSdk.Models;

namespace Torlavex.EvritraSdk.Models
{
    public class EvritraSdkConfig
    {
        public long AppId { get; set; }
        public long MchId { get; set; }
        public string Key { get; set; }
    }

    public class EvritraLoginInfo
    {
        public bool LoginStatus { get; set; }
        public string Token { get; set; }
    }
}

namespace Torlavex.EvritraSdk
{
    public static class EvritraSdkHelper
    {
        private static string s_testDeviceId;
        private static string s_testAccount;
        private static EvritraLoginInfo s_session;

        public static bool IsInit { get; private set; }

        /// <summary>0 after a call that worked (or a login window the user closed).</summary>
        public static int LastResultCode { get; private set; }

        /// <summary>The SDK does not start without its app key.</summary>
        public static bool Init(EvritraSdkConfig config)
        {
            LastResultCode = string.IsNullOrEmpty(config?.Key) ? 2 : 0;
            IsInit = LastResultCode == 0;
            return IsInit;
        }

        public static string GetDeviceID() => s_testDeviceId ?? Environment.MachineName;

        public static void SetTestDeviceID(string deviceId) => s_testDeviceId = deviceId;

        /// <summary>For tests and trials: the vendor account the next login signs in.</summary>
        public static void SetTestAccount(string evritraId) => s_testAccount = evritraId;

        public static EvritraLoginInfo GetLoginInfo() => s_session;

        public static Task<EvritraLoginInfo> LoginAsync(IntPtr parentHwnd)
        {
            var evritraId = s_testAccount ?? Environment.UserName;
            s_session = new EvritraLoginInfo { LoginStatus = true, Token = EvritraApiHelper.IssueToken(evritraId) };
            LastResultCode = 0;
            return Task.FromResult(s_session);
        }

        public static Task LogoutAsync()
        {
            if (s_session != null) EvritraApiHelper.RevokeToken(s_session.Token);
            s_session = null;
            return Task.CompletedTask;
        }
    }
}
