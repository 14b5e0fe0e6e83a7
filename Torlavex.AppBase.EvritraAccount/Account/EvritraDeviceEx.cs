/*
 * Provides extension methods that register, select and drive the device-based account, including
 * falling back to it when cached login fails. Two static handlers hook the account manager. One
 * retries device login whenever the login state returns to its default value, throttled by a
 * shared rate limiter. The other rewrites each incoming non-device user with device ids and, when
 * allowed, the device's VIP data. Each handler is removed before being added, so repeated enabling
 * leaves a single subscription per manager.
 */
using Torlavex.Common;
using Torlavex.Common.Utils;
using Torlavex.EvritraSdk;
using Torlavex.EvritraSdk.Models;
using Torlavex.Models.App;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.AppBase.Account
{
    public static class EvritraDeviceEx
    {
        /// <summary>
        /// Shared across all account managers and checked only with the one key used in
        /// AccountManager_LoginStateChanged, so every automatic device re-login draws on the same
        /// quota.
        /// </summary>
        static readonly RateLimiter s_r_rateLimiter = new RateLimiter(10, TimeSpan.FromSeconds(60));

        public static void RegisterEvritraDeviceAccount(this IAccountManager accountManager, InitFunction<EvritraAccountOptions> initFunc)
        {
            // The same opts.ApiConfig values fill both the API and the SDK config, with PrivateKey
            // becoming the SDK's Key.
            var opts = new EvritraAccountOptions();
            initFunc(opts);

            var account = new EvritraDeviceAccount()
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

            accountManager.RegisterAccount(AccountType.EvritraDevice.ToString(), account);
        }

        public static void UseEvritraDeviceAccount(this IAccountManager accountManager)
        {
            accountManager.SetCurrentAccount(AccountType.EvritraDevice.ToString());
        }

        public static void SetTestEvritraDeviceId(this IAccountManager accountManager, string deviceId)
        {
            EvritraSdkHelper.SetTestDeviceID(deviceId);
        }


        /// <summary>
        /// Despite its name, this runs the registered device account's LoginAsync, which is a
        /// server login, on every call. It throws LoginException if the device account was never
        /// registered.
        /// </summary>
        public static Task<User> GetEvritraDeviceUserInfoAsync(this IAccountManager accountManager)
        {
            var account = accountManager.GetAccount(AccountType.EvritraDevice.ToString());
            if (account is null)
            {
                throw new LoginException("EvritraDevice login method not registered.");
            }

            return account.LoginAsync();
        }

        public static Task<bool> LoginWithEvritraDeviceAsync(this IAccountManager accountManager,Window parentWindow = null)
        {
            return accountManager.LoginWithAccountNameAsync(AccountType.EvritraDevice.ToString(), parentWindow);
        }

        /// <summary>
        /// Only exceptions raised while starting the login are caught and logged here; in that case
        /// the result is false.
        /// </summary>
        public static Task<bool> TryLoginWithEvritraDeviceAsync(this IAccountManager accountManager, Window parentWindow = null)
        {
            try
            {
                return LoginWithEvritraDeviceAsync(accountManager, parentWindow);
            }
            catch (Exception ex)
            {
                TorlavexDev.Logger.Error(ex, nameof(TryLoginWithEvritraDeviceAsync));
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Subscribes the state handler first, so later transitions back to the default login state
        /// trigger another device login. It then tries the cached login and falls back to device
        /// login only when the cache returns false.
        /// </summary>
        public static async Task<bool> AutoLoginWithCacheOrEvritraDeviceAsync(this IAccountManager accountManager)
        {
            accountManager.LoginStateChanged -= AccountManager_LoginStateChanged;
            accountManager.LoginStateChanged += AccountManager_LoginStateChanged;

            var res = await accountManager.LoginByCacheAsync();
            if (!res)
            {
                //缓存登录失败，再次尝试登录
                return await accountManager.LoginWithEvritraDeviceAsync();
            }

            return res;
        }

        private static async void AccountManager_LoginStateChanged(object sender, EventArgs e)
        {
            var accountManager = (AccountManager)sender;

            // Only the enum's zero value triggers a retry, and the rate limiter decides whether
            // this attempt may run.
            if (accountManager.LoginState == default(LoginState))
            {
                
                if (s_r_rateLimiter.CheckRequest("LoginWithEvritraDevice"))
                {
                    await accountManager.TryLoginWithEvritraDeviceAsync();
                }

            }
        }


        public static Task<bool> TryAutoLoginWithCacheOrEvritraDeviceAsync(this IAccountManager accountManager)
        {
            try
            {
                return AutoLoginWithCacheOrEvritraDeviceAsync(accountManager);
            }
            catch (Exception ex)
            {
                TorlavexDev.Logger.Error(ex, nameof(TryAutoLoginWithCacheOrEvritraDeviceAsync));
            }

            return Task.FromResult(false);
        }


        /// <summary>
        /// 开启使用联想设备账号会员信息，修改账号会员信息被联想设备会员信息覆盖
        /// </summary>
        /// <param name="accountManager"></param>
        /// <param name="forceUsing">强制使用设备账号会员信息，即使账号已登录</param>
        public static void EnableUsingEvritraDeviceVipInfo(this IAccountManager accountManager, bool forceUsing = false)
        {
            accountManager.UserChanging -= AccountManager_UserChanging;
            accountManager.UserChanging += AccountManager_UserChanging;

            // Stored as an attached property on the manager under a key built from the account
            // type name, so each manager keeps its own setting. AccountManager_UserChanging reads
            // it back with false as the fallback.
            accountManager.SetAttachedPropertyValue(AccountType.EvritraDevice.ToString() + "_ForceUsingEvritraDeviceVipInfo", forceUsing);
        }

        /// <summary>
        /// Runs before a new user becomes current. Null users and device users are left alone. Any
        /// other user receives the device's LoginId and server Id as DeviceId and DeviceUserId,
        /// obtained by running a device login and waiting for it synchronously. A failure there is
        /// logged and leaves deviceUser null.
        /// </summary>
        private static void AccountManager_UserChanging(object sender, UserChangingEventArgs e)
        {
            if (e.NewUser is null || e.NewUser.AccountType == AccountType.EvritraDevice)
                return;

            var accountManger = (IAccountManager)sender;

            User deviceUser = null;
            try
            {
                deviceUser = Task.Run(async () =>
                {
                    return await accountManger.GetEvritraDeviceUserInfoAsync();
                }).Result;
            }
            catch (Exception ex)
            {
                TorlavexDev.Logger.Error(ex, nameof(AccountManager_UserChanging));
            }

            if (!(e.NewUser is null) && !(deviceUser is null))
            {
                e.NewUser.DeviceId = deviceUser.LoginId;
                e.NewUser.DeviceUserId = deviceUser.Id;
            }

            var forceUsing = (bool)accountManger.GetAttachedPropertyValueOrDefault(AccountType.EvritraDevice.ToString() + "_ForceUsingEvritraDeviceVipInfo", false);
            // Device VIP fields are copied when forced or when the new user is not VIP, and only
            // if the device user is VIP. For example, with forceUsing false and an account that is
            // already VIP, the account's own VIP data is kept.
            if (forceUsing || e.NewUser.IsVip == false)
            {
                try
                {
                    if (!(deviceUser is null) && deviceUser.IsVip)
                    {
                        e.NewUser.IsVip = deviceUser.IsVip;
                        e.NewUser.VipStartTime = deviceUser.VipStartTime;
                        e.NewUser.VipExpiredTime = deviceUser.VipExpiredTime;
                        e.NewUser.VipType = deviceUser.VipType;
                        e.NewUser.VipDeviceId = deviceUser.LoginId;
                        e.NewUser.VipDeviceUserId = deviceUser.Id;
                    }
                }
                catch (Exception ex)
                {
                    TorlavexDev.Logger.Error(ex, nameof(AccountManager_UserChanging));
                }
            }
        }

    }
}
