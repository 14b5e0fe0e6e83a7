using System.Threading.Tasks;
using System.Windows;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public enum DeviceVipMigrationOutcome
    {
        Completed,
        /// <summary>The server's answer is not known yet; the prompt may be offered again.</summary>
        Deferred,
        Cancelled,
        Failed,
    }

    /// <summary>
    /// Offers, after a paid order, to move the membership a device account just bought to the
    /// account it can be moved to. Enabled with IAccountManager.EnableVipMigrationPrompt.
    /// </summary>
    public interface IDeviceVipMigrationProvider
    {
        AccountType SourceAccountType { get; }

        bool CanShow(IAccountManager accountManager);

        Task<User> GetDeviceUserAsync(IAccountManager accountManager);

        Task<bool> IsPaidOrderEligibleAsync(IAccountManager accountManager, User deviceUser, string orderId, PayType payType);

        /// <summary>The key under which the prompt for this order is remembered as shown.</summary>
        string GetPromptStorageKey(string deviceUserId, string deviceLoginId, PayType payType, string orderId);

        Task<bool> EnsureTargetAccountAsync(IAccountManager accountManager, Window owner);

        Task<DeviceVipMigrationOutcome> ShowMigrationAsync(IAccountManager accountManager, Window owner);
    }
}
