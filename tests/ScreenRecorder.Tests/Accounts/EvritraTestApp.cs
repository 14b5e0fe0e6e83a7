using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.EvritraSdk;
using Torlavex.Models.App;
using Torlavex.Server;
using Xunit;

namespace ScreenRecorder.Tests.Accounts;

/// <summary>
/// The account code keeps process-wide state (AppManager.Current, the SDK session, the server
/// stand-in), so its tests run one at a time.
/// </summary>
[CollectionDefinition("Accounts", DisableParallelization = true)]
public class AccountsCollection
{
}

/// <summary>An app that sets up the Evritra accounts as the library's callers do.</summary>
public class EvritraTestApp : AppManager
{
    protected override void Create()
    {
        AppName = "ScreenRecorder";
        ServerAppConfig.EvritraVipSyncUrl = "stand-in";
        AccountManager.RegisterEvritraAccount(o => o.ApiConfig.PrivateKey = "key");
        AccountManager.RegisterEvritraDeviceAccount(o => o.ApiConfig.PrivateKey = "key");
        AccountManager.UseEvritraAccount();
    }
}

/// <summary>Each test runs on its own data folder, device id and Evritra ids.</summary>
public abstract class EvritraTestBase : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "account-tests", Guid.NewGuid().ToString("N"));
    protected readonly string DeviceId = "device-" + Guid.NewGuid().ToString("N");
    protected readonly AccountManager Mgr;

    protected EvritraTestBase()
    {
        Mgr = Restart();
        Mgr.SetTestEvritraDeviceId(DeviceId);
        SignInAs("evritra-a");
    }

    /// <summary>A new start of the app on the same data folder.</summary>
    protected AccountManager Restart()
    {
        var app = new EvritraTestApp { DataFolder = _folder };
        app.Start();
        return app.AccountManager;
    }

    /// <summary>The vendor account the SDK signs in next.</summary>
    protected void SignInAs(string name) => EvritraSdkHelper.SetTestAccount(name + "-" + DeviceId);

    /// <summary>The device user buys a membership, then the Evritra account signs in.</summary>
    protected async Task<User> VipDeviceThenEvritraAsync()
    {
        await Mgr.LoginWithEvritraDeviceAsync();
        var device = Mgr.User;
        ServerApiHelper.SetVip(device.Id);
        Assert.True(await Mgr.LoginAsync());
        return device;
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
