using Torlavex.Models.App;
using Torlavex.Server;
using Xunit;

namespace ScreenRecorder.Tests.Accounts;

[Collection("Accounts")]
public class EmailAccountTests : EmailTestBase
{
    [Fact]
    public async Task Email_RegistersOnce_SignsInWithItsPassword_AndRefreshesFromItsToken()
    {
        var email = NewEmail();
        Assert.True((await RegisterAsync(email)).IsOk);
        var used = await RegisterAsync(email, "another-pwd1");
        Assert.False(used.IsOk);
        // The text EmailLoginWindow looks for to say the email is registered.
        Assert.Contains("email has been used", used.Message);

        Assert.Null(await SignInEmailAsync(email, "wrong-pwd12"));
        var user = await SignInEmailAsync(email);
        ServerApiHelper.SetVip(user.Id);

        var restarted = Restart();
        Assert.True(await restarted.LoginByCacheAsync());
        Assert.Equal(AccountType.Email, restarted.User.AccountType);
        Assert.Equal(user.Id, restarted.User.Id);
        Assert.Equal(email, restarted.User.LoginId);
        Assert.Equal(email, restarted.User.Name);
        Assert.True(restarted.User.IsVip);
    }

    [Fact]
    public async Task ResetPassword_TakesTheMailedCode()
    {
        var email = NewEmail();
        await RegisterAsync(email);
        var code = await SendCodeAsync(email);

        Assert.False((await ResetPasswordAsync(email, "000000", "new-pwd123")).IsOk);
        Assert.True((await ResetPasswordAsync(email, code, "new-pwd123")).IsOk);

        Assert.Null(await SignInEmailAsync(email));
        Assert.NotNull(await SignInEmailAsync(email, "new-pwd123"));
    }

    [Fact]
    public async Task DeviceAccount_SignsInAsThisMachine_AndKeepsItsLogin()
    {
        var device = await SignInDeviceAsync();
        Assert.Equal(AccountType.Device, device.AccountType);
        Assert.Equal(DeviceId, device.LoginId);
        Assert.Equal(device.Id, device.DeviceUserId);

        await Mgr.LogoutAsync();
        Assert.Same(device, Mgr.User);

        var restarted = Restart();
        Assert.True(await restarted.LoginByCacheAsync());
        Assert.Equal(device.Id, restarted.User.Id);
    }
}
