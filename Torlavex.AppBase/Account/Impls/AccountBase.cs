using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase.Account.Helpers;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;

namespace Torlavex.AppBase.Account.Impls
{
    public abstract class AccountBase : IAccount
    {
        /// <summary>
        /// When this is true, AccountManager.LogoutAsync leaves the user signed in.
        /// </summary>
        public virtual bool KeepLogin => false;

        public abstract Task<User> LoginAsync(Window parentWindow = null);

        public abstract Task LogoutAsync();

        /// <summary>
        /// Reads the user again from the account server under the same platform and login id it
        /// signed in with, keeping the fields only this client knows.
        /// </summary>
        public virtual async Task<User> UpdateUserAsync(User user)
        {
            // The platform comes from the account type, so email accounts are looked up as "EM".
            var res = await ServerApiHelper.LoginByIdAsync(new LoginByIdParams()
            {
                LoginPlatform = user.AccountType.GetLoginPlatformString(),
                OpenId = user.LoginId,
            }, AppManager.Current.ServerAppConfig);
            // A non-OK answer throws LoginException, which LoginByCacheAsync treats as a refusal
            // and deletes the cache. Other exceptions there keep the cached user offline.
            if (!res.IsOk)
            {
                throw new LoginException(res.SourceContent);
            }

            var userNew = UserHelper.ApiUserInfo2AccountUser(res.Data);
            // These fields aren't in the server data, so they are carried over from the given
            // user, OfflineTime included. Callers that want it cleared must do so themselves.
            userNew.LoginId = user.LoginId;
            userNew.AccountType = user.AccountType;
            userNew.AccountTypeName = user.AccountTypeName;
            userNew.AccountTypeImage = user.AccountTypeImage;
            userNew.Tag = user.Tag;
            userNew.DeviceId = user.DeviceId;
            userNew.DeviceUserId = user.DeviceUserId;
            userNew.OfflineTime = user.OfflineTime;
            return userNew;
        }
    }
}
