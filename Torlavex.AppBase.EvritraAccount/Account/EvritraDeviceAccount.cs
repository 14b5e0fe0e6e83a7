/*
 * Signs the app in per device without any interactive step. After lazy SDK initialization it reads
 * the SDK device id and uses it as the OpenId for a server login under the EvritraDevice account
 * type, with no token exchange through the API. The resulting user carries the device id as both
 * LoginId and DeviceId, and its own server id as DeviceUserId.
 */
using Torlavex.AppBase.Account.Helpers;
using Torlavex.AppBase.Account.Impls;
using Torlavex.EvritraApi.Models;
using Torlavex.EvritraSdk;
using Torlavex.EvritraSdk.Models;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.AppBase.Account
{
    [DeviceAccount]
    public class EvritraDeviceAccount : AccountBase
    {

        /// <summary>
        /// Overridden to true here; EvritraAccount does not override it.
        /// </summary>
        public override bool KeepLogin => true;

        public EvritraSdkConfig SdkConfig { get; set; }

        public EvritraApiConfig ApiConfig { get; set; } = new EvritraApiConfig();

        public override async Task<User> LoginAsync(Window parentWindow = null)
        {
            if (!EvritraSdkHelper.IsInit)
            {
                if (!EvritraSdkHelper.Init(this.SdkConfig))
                {
                    throw new LoginException(string.Format("evritra sdk init error {0}", EvritraSdkHelper.LastResultCode));
                }
            }

            string deviceId = EvritraSdkHelper.GetDeviceID();
            var accountType = AccountType.EvritraDevice;
            // EnabledLimit is explicitly false for device logins, while the interactive login
            // leaves it unset.
            var res = await ServerApiHelper.LoginByIdAsync(new LoginByIdParams()
            {
                LoginPlatform = accountType.GetLoginPlatformString(),
                OpenId = deviceId,
                EnabledLimit = false,
            }, AppManager.Current.ServerAppConfig);
            if (!res.IsOk)
            {
                throw new LoginException(res.SourceContent);
            }

            var userInfo = UserHelper.ApiUserInfo2AccountUser(res.Data);
            userInfo.LoginId = deviceId;
            userInfo.DeviceId = deviceId;
            userInfo.DeviceUserId = userInfo.Id;
            userInfo.AccountType = accountType;
            userInfo.AccountTypeImage = "/Torlavex.AppBase.EvritraAccount;component/Resources/lx.png";
            return userInfo;
        }

        /// <summary>
        /// Does not call EvritraSdkHelper.LogoutAsync, so logging out of the device account leaves
        /// any SDK session untouched.
        /// </summary>
        public override Task LogoutAsync()
        {
            return Task.CompletedTask;
        }

    }
}
