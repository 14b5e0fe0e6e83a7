using System.Security.Cryptography;
using System.Text;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Account.Helpers;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using Xunit;

namespace ScreenRecorder.Tests.Accounts;

/// <summary>An app that sets up the email and overseas device accounts as the library's callers do.</summary>
public class EmailTestApp : AppManager
{
    protected override void Create()
    {
        AppName = "ScreenRecorder";
        AccountManager.RegisterEmailAccount();
        AccountManager.RegisterOverseasDeviceAccount();
        AccountManager.UseEmailAccount();
    }
}

/// <summary>
/// Each test runs on its own data folder and device id. EmailLoginWindow cannot open here, so its
/// server calls are made as its handlers make them.
/// </summary>
public abstract class EmailTestBase : IDisposable
{
    protected const string Password = "secret-pwd1";
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "account-tests", Guid.NewGuid().ToString("N"));
    protected readonly string DeviceId = "device-" + Guid.NewGuid().ToString("N");
    protected readonly AccountManager Mgr;

    protected EmailTestBase()
    {
        Mgr = Restart();
        Mgr.SetTestOverseasDeviceId(DeviceId);
    }

    /// <summary>A new start of the app on the same data folder.</summary>
    protected AccountManager Restart()
    {
        var app = new EmailTestApp { DataFolder = _folder };
        app.Start();
        return app.AccountManager;
    }

    protected static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.com";

    private static ServerAppConfig Config => AppManager.Current.ServerAppConfig;

    /// <summary>The window sends the password's MD5.</summary>
    private static string Md5(string pwd) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(pwd))).ToLowerInvariant();

    /// <summary>The send-code button, then the mailed code read back.</summary>
    protected static async Task<string> SendCodeAsync(string email)
    {
        var sent = await ServerApiHelper.G_AliEmailCodeSendAsync(new G_AliEmailCodeSendParams { Email = email, ProductName = AppManager.Current.AppName }, Config);
        Assert.True(sent.IsOk);
        return ServerApiHelper.GetSentCode(email);
    }

    /// <summary>HandleRegister after a code was sent.</summary>
    protected static async Task<ApiCommonResult> RegisterAsync(string email) =>
        await ServerApiHelper.G_EmailCodeRegisterAsync(new G_EmailCodeRegisterParams
        {
            Email = email,
            Code = await SendCodeAsync(email),
            Password = Md5(Password),
            LoginPlatform = "EM",
            PlatformType = AppManager.Current.AppInfo.Platform.ToString(),
        }, Config);

    /// <summary>
    /// HandleLogin: null where the window shows its error, else the user it closes with, which the
    /// account manager then stores.
    /// </summary>
    protected async Task<User> SignInEmailAsync(string email)
    {
        var res = await ServerApiHelper.G_EmailLoginAsync(new G_EmailLoginParams { Email = email, Password = Md5(Password) }, Config);
        if (res.Data == null) return null;
        var user = UserHelper.ApiUserInfo2AccountUser_G(res.Data);
        user.LoginId = email;
        user.Name = email;
        user.AccountType = AccountType.Email;
        user.AccountTypeName = AccountType.Email.ToString();
        Mgr.UpdateUser(user);
        return user;
    }

    protected async Task<User> NewEmailUserAsync()
    {
        var email = NewEmail();
        Assert.True((await RegisterAsync(email)).IsOk);
        return await SignInEmailAsync(email);
    }

    protected async Task<User> SignInDeviceAsync()
    {
        Assert.True(await Mgr.LoginWithAccountNameAsync(AccountType.Device.ToString(), null));
        return Mgr.User;
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
