using Torlavex.AppBase;
using Torlavex.AppBase.Account;

namespace AccountExample
{
    /// <summary>The app's AppManager: its accounts are registered and chosen in Create().</summary>
    public class ExampleAppManager : AppManager
    {
        protected override void Create()
        {
            AppName = "AccountExample";
            // The vendor's keys of this app (any non-empty key starts the vendor SDK stand-in).
            AccountManager.RegisterEvritraAccount(o => o.ApiConfig.PrivateKey = "example-key");
            AccountManager.RegisterEvritraDeviceAccount(o => o.ApiConfig.PrivateKey = "example-key");
            AccountManager.RegisterOverseasDeviceAccount();
            AccountManager.RegisterEmailAccount();
            AccountManager.UseEmailAccount();
        }
    }
}
