/*
 * Implements the interactive account login. It makes sure the SDK is initialized, gets an SDK
 * login token, and exchanges that token through the API for the account's EvritraId. LoginAsync
 * then signs in to the app server with that id, while UpdateUserAsync uses it to revalidate a
 * stored user. The SDK is shared static state behind EvritraSdkHelper, so whichever call comes
 * first initializes it, and its LastResultCode separates failures from a zero-code unsuccessful
 * login. LogoutAsync just forwards to the SDK logout.
 */
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Account.Helpers;
using Torlavex.AppBase.Account.Impls;
using Torlavex.EvritraApi;
using Torlavex.EvritraApi.Models;
using Torlavex.EvritraSdk;
using Torlavex.EvritraSdk.Models;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace Torlavex.AppBase.Account
{
    public class EvritraAccount : AccountBase
    {

        /// <summary>
        /// Passed to EvritraSdkHelper.Init whenever the SDK is not yet initialized. Unlike
        /// ApiConfig it has no default, so the registering code fills it in.
        /// </summary>
        public EvritraSdkConfig SdkConfig { get; set; }

        public EvritraApiConfig ApiConfig { get; set; } = new EvritraApiConfig();


        /// <summary>
        /// Revalidates a stored user. It returns null, rather than throwing, when the SDK reports
        /// no active login, when the API rejects the token, or when the token belongs to an
        /// EvritraId other than user.LoginId. Of the checks made here, only a failed SDK init
        /// throws.
        /// </summary>
        public override async Task<User> UpdateUserAsync(User user)
        {
            if (!EvritraSdkHelper.IsInit)
            {
                if (!EvritraSdkHelper.Init(this.SdkConfig))
                {
                    throw new LoginException(string.Format("evritra sdk init error {0}", EvritraSdkHelper.LastResultCode));
                }
            }

            var sdkLoginInfo = EvritraSdkHelper.GetLoginInfo();
            if (sdkLoginInfo is null || !sdkLoginInfo.LoginStatus)
            {
                return null;
            }

            var apiRes = await EvritraApiHelper.GetUserInfoByTokenAsync(new EvritraApiGetUserInfoByTokenParams()
            {
                Token = sdkLoginInfo.Token
            }, this.ApiConfig);
            if (!apiRes.IsOk)
            {
                return null;
            }

            // LoginAsync stored the EvritraId as LoginId, so a mismatch means the SDK is now
            // signed in as a different account than the one being restored.
            if(apiRes.Data.EvritraId != user.LoginId)
            {
                return null;
            }


            var userInfo = await base.UpdateUserAsync(user);

            // Replaces Tag with a dictionary holding both the SDK login info and the API user data
            // under sdk_data and api_data. LoginAsync stores only the SDK login info in Tag, so
            // Tag's shape depends on which path produced the user.
            userInfo.Tag = new Dictionary<string, object>()
            {
                ["sdk_data"] = sdkLoginInfo,
                ["api_data"] = apiRes.Data,
            };

            return userInfo;
        }

        public override async Task<User> LoginAsync(Window parentWindow = null)
        {
            if (!EvritraSdkHelper.IsInit)
            {
                if (!EvritraSdkHelper.Init(this.SdkConfig))
                {
                    throw new LoginException(string.Format("evritra sdk init error {0}", EvritraSdkHelper.LastResultCode));
                }
            }

            // IntPtr.Zero is passed when no window is given; otherwise the WPF window's native
            // handle goes to the SDK login call.
            IntPtr parentHandle = IntPtr.Zero;
            if (!(parentWindow is null))
            {
                parentHandle = new WindowInteropHelper(parentWindow).Handle;
            }


            var loginInfo = await EvritraSdkHelper.LoginAsync(parentHandle);
            if (!loginInfo.LoginStatus)
            {
                // An unsuccessful login with LastResultCode 0 returns null instead of throwing, so
                // callers must treat a null user as no login. Any nonzero code becomes a
                // LoginException carrying that code.
                if (EvritraSdkHelper.LastResultCode == 0)
                {
                    return null;
                }

                throw new LoginException(string.Format("evritra sdk login error {0}", EvritraSdkHelper.LastResultCode));
            }

            var apiRes = await EvritraApiHelper.GetUserInfoByTokenAsync(new EvritraApiGetUserInfoByTokenParams()
            {
                Token = loginInfo.Token
            }, this.ApiConfig);
            if (!apiRes.IsOk)
            {
                throw new LoginException(string.Format("evritra api login error {0}", EvritraSdkHelper.LastResultCode));
            }


            var accountType = AccountType.Evritra;
            // Signs in to the app server with the API's EvritraId as OpenId under this account
            // type's platform string. On failure, the raw response body becomes the exception
            // message.
            var res = await ServerApiHelper.LoginByIdAsync(new LoginByIdParams()
            {
                LoginPlatform = accountType.GetLoginPlatformString(),
                OpenId = apiRes.Data.EvritraId,
            }, AppManager.Current.ServerAppConfig);
            if (!res.IsOk)
            {
                throw new LoginException(res.SourceContent);
            }

            var userInfo = UserHelper.ApiUserInfo2AccountUser(res.Data);
            // This LoginId is what UpdateUserAsync later compares against the owner of the SDK
            // token.
            userInfo.LoginId = apiRes.Data.EvritraId;
            userInfo.AccountType = accountType;
            userInfo.AccountTypeImage = "/Torlavex.AppBase.EvritraAccount;component/Resources/lx.png";
            userInfo.Tag = loginInfo;
            return userInfo;
        }

        public override async Task LogoutAsync()
        {
            await EvritraSdkHelper.LogoutAsync();
        }

    }
}
