/*
 * Supplies the device-account side of VIP migration: deciding when a paid device-bound account
 * should be offered a move to a stored Evritra account, checking an order's eligibility, keying
 * the prompt per order, signing in the target account and mapping the migration dialog's result. A
 * single shared instance is exposed, and the class keeps no state of its own. Every decision reads
 * the account manager passed in. The offer and order checks share the same user conditions: device
 * account type, paid, not trial and no offline time.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.Models.App;

namespace Torlavex.AppBase.EvritraAccount.Helpers;

internal class EvritraDeviceVipMigrationProvider : IDeviceVipMigrationProvider
{
    internal static readonly EvritraDeviceVipMigrationProvider Instance = new();

    public AccountType SourceAccountType => AccountType.EvritraDevice;

    public bool CanShow(IAccountManager accountManager)
    {
        // A null manager yields a null user here, and the pattern check below then returns false.
        var user = accountManager?.User;
        // The prompt shows only for a logged-in, paid, non-trial, online device account that is
        // also stored under EvritraDevice.
        if (accountManager is not { IsLogin: true } ||
            user?.AccountType != SourceAccountType ||
            !user.IsVip ||
            user.IsTrialVip ||
            user.OfflineTime is not null ||
            accountManager.GetAccount(AccountType.EvritraDevice.ToString()) is null)
        {
            return false;
        }

        var evritra = accountManager.GetAccount(AccountType.Evritra.ToString());
        // A migration target is needed: a stored Evritra account that is not itself device-bound.
        return evritra is not null && !evritra.IsDeviceAccount();
    }

    public Task<User?> GetDeviceUserAsync(IAccountManager accountManager)

        => accountManager.GetEvritraDeviceUserInfoAsync();

    /// <summary>
    /// Eligibility comes only from the fetched device user and order id; accountManager and payType
    /// do not affect it. A blank order id or a missing token makes it false.
    /// </summary>
    public Task<bool> IsPaidOrderEligibleAsync(
        IAccountManager accountManager,
        User? deviceUser,
        string orderId,
        PayType payType)

        => Task.FromResult(!string.IsNullOrWhiteSpace(orderId) &&
                           deviceUser?.AccountType == SourceAccountType &&
                           deviceUser.IsVip &&
                           !deviceUser.IsTrialVip &&
                           deviceUser.OfflineTime is null &&
                           !string.IsNullOrWhiteSpace(deviceUser.Token));

    public string GetPromptStorageKey(
        string deviceUserId,
        string deviceLoginId,
        PayType payType,
        string orderId)
    {
        // Newline separators keep inputs such as ("ab","c") and ("a","bc") distinct. The key is a
        // fixed prefix plus 64 uppercase hex digits from the 32-byte hash, so the same user,
        // login, pay type and order always map to the same key.
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(
            deviceUserId + "\n" + deviceLoginId + "\n" + payType + "\n" + orderId));
        return "VipMigrationPrompt_EvritraDevice_" +
               BitConverter.ToString(hash).Replace("-", "");
    }

    public async Task<bool> EnsureTargetAccountAsync(
        IAccountManager accountManager,
        Window owner)
    {
        // If the Evritra account is already signed in, no login is attempted.
        if (accountManager.IsLogin && accountManager.User?.AccountType == AccountType.Evritra)
            return true;

        var evritra = accountManager.GetAccount(AccountType.Evritra.ToString());
        // A missing Evritra account, or one that is itself device-bound, cannot serve as the
        // migration target.
        if (evritra is null || evritra.IsDeviceAccount()) return false;

        try
        {
            // Login must succeed and also leave a Evritra user as the current user; otherwise the
            // target is treated as not ready.
            return await accountManager.LoginWithAccountNameAsync(
                       AccountType.Evritra.ToString(),
                       owner) &&
                   accountManager.IsLogin &&
                   accountManager.User?.AccountType == AccountType.Evritra;
        }
        catch
        {
            // Any login exception is swallowed and reported as the target not being ready.
            return false;
        }
    }

    public async Task<DeviceVipMigrationOutcome> ShowMigrationAsync(
        IAccountManager accountManager,
        Window owner)
    {
        var result = await accountManager.ShowEvritraDeviceVipMigrationAsync(owner);
        if (result.Success)
            return DeviceVipMigrationOutcome.Completed;
        // Only a Pending status keeps the migration open for later; every other unsuccessful
        // status counts as cancelled.
        return result.Status == EvritraDeviceVipMigrationStatus.Pending
            ? DeviceVipMigrationOutcome.Deferred
            : DeviceVipMigrationOutcome.Cancelled;
    }
}
