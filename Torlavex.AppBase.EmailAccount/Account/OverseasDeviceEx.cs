using Torlavex.Models.App;
using System.Threading.Tasks;

namespace Torlavex.AppBase.Account
{
    /// <summary>
    /// Extensions to register and use the overseas device sign-in.
    /// </summary>
    public static class OverseasDeviceEx
    {
        /// <summary>
        /// Registers the device account under "Device", the key the overseas migration looks up.
        /// Call it in AppManager's Create().
        /// </summary>
        public static void RegisterOverseasDeviceAccount(this IAccountManager accountManager)
        {
            accountManager.RegisterAccount(AccountType.Device.ToString(), new OverseasDeviceAccount());
        }

        public static void SetTestOverseasDeviceId(this IAccountManager accountManager, string deviceId)
        {
            OverseasDeviceAccount.TestDeviceId = deviceId;
        }

        public static Task<User> GetTorlavexDeviceUserInfoOverseasAsync(this IAccountManager accountManager)
        {
            var account = accountManager.GetAccount(AccountType.Device.ToString());
            if (account is null)
            {
                throw new LoginException("Device login method not registered.");
            }

            // A full device login on every call returns a fresh device user without changing the
            // current account.
            return account.LoginAsync();
        }
    }
}
