/*
 * Provides extension methods for the interactive account. They register it from the same option
 * types as the device account and select it as current. They also run the shared migration service
 * without asking the user and check whether the logged-in account already received the device VIP.
 * Finally, they register a store rating component. EvritraAccountOptions and EvritraConfig hold
 * the values both registrations read.
 */
using Torlavex.AppBase.Account;
using Torlavex.AppBase.EvritraAccount;
using Torlavex.AppBase.EvritraAccount.Helpers;
using Torlavex.EvritraApi.Models;
using Torlavex.EvritraSdk.Models;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torlavex.AppBase.Account
{
    public static class EvritraEx
    {

        public static void RegisterEvritraAccount(this IAccountManager accountManager, InitFunction<EvritraAccountOptions> initFunc)
        {
            var opts = new EvritraAccountOptions();
            initFunc(opts);

            var account = new EvritraAccount()
            {
                ApiConfig = new EvritraApi.Models.EvritraApiConfig()
                {
                    AppId = opts.ApiConfig.AppId,
                    MchId = opts.ApiConfig.MchId,
                    PrivateKey = opts.ApiConfig.PrivateKey,
                },
                SdkConfig = new EvritraSdkConfig()
                {
                    AppId = opts.ApiConfig.AppId,
                    MchId = opts.ApiConfig.MchId,
                    Key = opts.ApiConfig.PrivateKey,
                },
            };

            accountManager.RegisterAccount(AccountType.Evritra.ToString(), account);
        }

        public static void UseEvritraAccount(this IAccountManager accountManager)
        {
            accountManager.SetCurrentAccount(AccountType.Evritra.ToString());
        }

        public static async Task EvritraDeviceVipSyncToEvritraAccountAsync(this IAccountManager accountManager)
        {
            // The confirmation callback always answers true, so no dialog is shown. Any status
            // other than Succeeded or SucceededRefreshPending becomes a VipSyncException carrying
            // the same text GetMessage gives the dialog flow.
            var result = await EvritraVipMigrationEx.GetService(accountManager).RunAsync(target =>
                Task.FromResult(true));
            if (!result.Success)
            {
                throw new VipSyncException(EvritraVipMigrationEx.GetMessage(result.Status));
            }
        }

        /// <summary>
        /// 查询当前联想账号是否已经同步过设备 VIP。
        /// </summary>
        public static async Task<bool> QueryEvritraDeviceVipSyncStateAsync(this IAccountManager accountManager)
        {
            // Requires a logged-in interactive account, because its LoginId is the id searched for
            // in the server's answer.
            if (!accountManager.IsLogin || accountManager.User.AccountType != AccountType.Evritra)
            {
                throw new VipSyncException("Please log in to your Evritra account.");
            }

            // Performs a device login to get a device user, whose token is sent to ask the server
            // which EvritraIds this device's VIP was synced to.
            var deviceUser = await accountManager.GetEvritraDeviceUserInfoAsync();

            var res = await ServerApiHelper.EvritraVipSyncQueryAsync(new EvritraVipSyncQueryParams()
            {
                AccessToken = deviceUser.Token,
            }, AppManager.Current.ServerAppConfig);
            if (!res.IsOk)
                throw new VipSyncException(res.Message);

            // True only when the list exists and contains the current LoginId; a null list counts
            // as not synced.
            return res.Data.EvritraIds?.Contains(accountManager.User.LoginId) == true;
        }


        public static void RegisterEvritraStoreRating(this AppManager appManager, InitFunction<EvritraStoreRatingOptions> initFunc)
        {
            var opts = new EvritraStoreRatingOptions();
            initFunc(opts);

            var r = new EvritraStoreRating(opts);
            appManager.RegisterRating(r);
        }

    }


    public class EvritraAccountOptions
    {
        public EvritraConfig ApiConfig { get; set; } = new EvritraConfig();


    }

    /// <summary>
    /// Both Register methods copy MchId and AppId into the API and SDK configs, and PrivateKey into
    /// both PrivateKey and the SDK Key.
    /// </summary>
    public class EvritraConfig
    {
        public long MchId { get; set; }

        public long AppId { get; set; }

        public string PrivateKey { get; set; }

    }
}
