/*
 * Decides whether a device account's VIP can be moved to a stored email account on the overseas
 * server, and runs that move. CanShow gates the prompt on local login state, and
 * IsPaidOrderEligibleAsync confirms with the server that an order is paid and belongs to the
 * device user. EnsureTargetAccountAsync switches to the email login when needed, and then
 * ShowMigrationAsync runs the dialog and maps its result. GetPromptStorageKey derives a
 * fixed-length key for each user, login, pay type and order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase.EmailAccount.Helpers;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using Torlavex.AppBase.Account;

namespace Torlavex.AppBase.EmailAccount.Helpers
{
    internal class OverseasDeviceVipMigrationProvider : IDeviceVipMigrationProvider
    {
        internal static readonly OverseasDeviceVipMigrationProvider Instance = new OverseasDeviceVipMigrationProvider();

        public AccountType SourceAccountType { get; } = AccountType.Device;

        public bool CanShow(IAccountManager accountManager)
        {
            var user = accountManager?.User;
            // True only for a logged-in device user with a paid, non-trial VIP and no OfflineTime,
            // when a device account is stored and a stored email account is not itself a device
            // account; a null manager gives false.
            return accountManager is not null &&
                   accountManager.IsLogin &&
                   user?.AccountType == SourceAccountType &&
                   user.IsVip &&
                   !user.IsTrialVip &&
                   user.OfflineTime is null &&
                   accountManager.GetAccount(AccountType.Device.ToString()) is not null &&
                   accountManager.GetAccount(AccountType.Email.ToString()) is IAccount account &&
                   !account.IsDeviceAccount();
        }

        public Task<User> GetDeviceUserAsync(IAccountManager accountManager)
            => accountManager.GetTorlavexDeviceUserInfoOverseasAsync();

        public async Task<bool> IsPaidOrderEligibleAsync(IAccountManager accountManager, User deviceUser, string orderId, PayType payType)
        {
            // Rejects bad input before any server call is made.
            if (string.IsNullOrWhiteSpace(orderId) ||
                deviceUser?.AccountType != SourceAccountType ||
                !deviceUser.IsVip ||
                deviceUser.IsTrialVip ||
                deviceUser.OfflineTime is not null ||
                string.IsNullOrWhiteSpace(deviceUser.Id) ||
                string.IsNullOrWhiteSpace(deviceUser.Token))
                return false;

            var order = await QueryOrderAsync(orderId).ConfigureAwait(false);
            var data = order?.Data;
            // The order must succeed, be in pay state Y, and match both the order id and the
            // device user's Id exactly, so an order paid by another user fails.
            return order?.IsOk == true &&
                   data?.GetPayState() == PayState.Y &&
                   string.Equals(data.OutTradeNo, orderId, StringComparison.Ordinal) &&
                   string.Equals(data.UserId, deviceUser.Id, StringComparison.Ordinal);
        }

        protected virtual Task<G_QueryOrderResult> QueryOrderAsync(string orderId)
            => ServerApiHelper.G_QueryOrderAsync(new G_QueryOrderParams { OutTradeNo = orderId }, AppManager.Current.ServerAppConfig);

        public string GetPromptStorageKey(string deviceUserId, string deviceLoginId, PayType payType, string orderId)
        {
            using SHA256 sha = SHA256.Create();
            // The newline separators keep fields apart, so user "ab" with login "c" and user "a"
            // with login "bc" hash differently.
            string raw = deviceUserId + "\n" + deviceLoginId + "\n" + payType.ToString() + "\n" + orderId;
            // The SHA-256 digest becomes 64 uppercase hex characters once the dashes are removed,
            // whatever the input length.
            return "VipMigrationPrompt_G_Device_" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(raw))).Replace("-", "");
        }

        public async Task<bool> EnsureTargetAccountAsync(IAccountManager accountManager, Window owner)
        {
            if (accountManager is null) return false;
            if (accountManager.IsLogin && accountManager.User?.AccountType == AccountType.Email) return true;
            if (accountManager.GetAccount(AccountType.Email.ToString()) is not IAccount account || account.IsDeviceAccount()) return false;
            try
            {
                // A login that throws counts as a failure, and the active user is checked again
                // after the login reports success.
                if (!await accountManager.LoginWithAccountNameAsync(AccountType.Email.ToString(), owner)) return false;
                return accountManager.IsLogin && accountManager.User?.AccountType == AccountType.Email;
            }
            catch
            {
                return false;
            }
        }

        public async Task<DeviceVipMigrationOutcome> ShowMigrationAsync(IAccountManager accountManager, Window owner)
        {
            OverseasDeviceVipMigrationResult result = await accountManager.ShowOverseasDeviceVipMigrationAsync(owner);
            if (result.Success) return DeviceVipMigrationOutcome.Completed;
            // Only Pending means retry later, and every other unsuccessful status maps to Failed.
            return result.Status == OverseasDeviceVipMigrationStatus.Pending
                ? DeviceVipMigrationOutcome.Deferred
                : DeviceVipMigrationOutcome.Failed;
        }
    }
}
