using Microsoft.Win32;
using Torlavex.AppBase.Account.Helpers;
using Torlavex.AppBase.Account.Impls;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.AppBase.Account
{
    /// <summary>
    /// Signs in as this machine, by its id, on the account server; there is no interactive step.
    /// Its user is the source of the overseas device membership migration.
    /// </summary>
    [DeviceAccount]
    public class OverseasDeviceAccount : AccountBase
    {
        /// <summary>Set by SetTestOverseasDeviceId in place of this machine's id.</summary>
        internal static string TestDeviceId;

        /// <summary>
        /// The device login is kept; logging out has nothing to end.
        /// </summary>
        public override bool KeepLogin => true;

        public override async Task<User> LoginAsync(Window parentWindow = null)
        {
            string deviceId = TestDeviceId ?? GetMachineId();
            var accountType = AccountType.Device;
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
            // For a device login the user id itself is the device user id.
            userInfo.DeviceUserId = userInfo.Id;
            userInfo.AccountType = accountType;
            return userInfo;
        }

        public override Task LogoutAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>Windows' id of this installation, or the machine name where it cannot be read.</summary>
        private static string GetMachineId()
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                return key?.GetValue("MachineGuid") as string ?? Environment.MachineName;
            }
        }
    }
}
