/*
 * Exercises the Evritra sign-in flow. The device account signs in first, then LoginAsync replaces
 * it with the vendor account set by the SDK test hook, and Restart checks what the next start
 * restores from the shared data folder. The base constructor calls SignInAs("evritra-a"). Calling
 * SignInAs with another name mid-test makes the SDK session belong to a different vendor account
 * than the cached user.
 */
using Torlavex.AppBase.Account;
using Torlavex.EvritraSdk;
using Torlavex.Models.App;
using Torlavex.Server;
using Xunit;

namespace ScreenRecorder.Tests.Accounts;

[Collection("Accounts")]
public class EvritraAccountTests : EvritraTestBase
{
    [Fact]
    public async Task AutoLogin_UsesTheDevice_ThenTheCachedEvritraUserAfterARestart()
    {
        Assert.True(await Mgr.AutoLoginWithCacheOrEvritraDeviceAsync());
        var device = Mgr.User;
        Assert.Equal(AccountType.EvritraDevice, device.AccountType);
        Assert.Equal(DeviceId, device.LoginId);
        Assert.Equal(device.Id, device.DeviceUserId);

        Assert.True(await Mgr.LoginAsync());
        var evritra = Mgr.User;
        Assert.Equal(AccountType.Evritra, evritra.AccountType);
        Assert.NotEqual(device.Id, evritra.Id);

        var restarted = Restart();
        Assert.True(await restarted.AutoLoginWithCacheOrEvritraDeviceAsync());
        Assert.Equal(evritra.Id, restarted.User.Id);
        Assert.IsType<Dictionary<string, object>>(restarted.User.Tag);
        Assert.Equal(LoginState.Login, restarted.LoginState);
    }

    [Fact]
    public async Task CachedEvritraUser_IsNotRestored_WhenTheSdkSessionIsAnotherAccount()
    {
        Assert.True(await Mgr.LoginAsync());
        // SignInAs only chooses the account the SDK signs in next. The SDK login call below is
        // what moves the session to "evritra-b" before the restart.
        SignInAs("evritra-b");
        await EvritraSdkHelper.LoginAsync(IntPtr.Zero);

        var restarted = Restart();
        Assert.True(await restarted.AutoLoginWithCacheOrEvritraDeviceAsync());
        // The cached user belongs to "evritra-a", so the restart falls back to the device account
        // instead of restoring it.
        Assert.Equal(AccountType.EvritraDevice, restarted.User.AccountType);
    }

    [Fact]
    public async Task Logout_EndsTheSdkSession_AndTheDeviceSignsInAgain()
    {
        await Mgr.AutoLoginWithCacheOrEvritraDeviceAsync();
        Assert.True(await Mgr.LoginAsync());

        await Mgr.LogoutAsync();

        Assert.Null(EvritraSdkHelper.GetLoginInfo());
        Assert.Equal(AccountType.EvritraDevice, Mgr.User?.AccountType);
        // The device login is kept.
        await Mgr.LogoutAsync();
        Assert.True(Mgr.IsLogin);
    }

    [Fact]
    public async Task DeviceVip_IsShownOnAnotherUser_WhenEnabled()
    {
        await Mgr.LoginWithEvritraDeviceAsync();
        var device = Mgr.User;
        ServerApiHelper.SetVip(device.Id);
        // Enabled after the device user is marked VIP. The next Evritra login then shows that
        // membership, and VipDeviceUserId names the device user it comes from.
        Mgr.EnableUsingEvritraDeviceVipInfo();

        Assert.True(await Mgr.LoginAsync());

        Assert.Equal(AccountType.Evritra, Mgr.User.AccountType);
        Assert.True(Mgr.User.IsVip);
        Assert.Equal(device.Id, Mgr.User.VipDeviceUserId);
        Assert.Equal(DeviceId, Mgr.User.DeviceId);
    }

    [Fact]
    public async Task DeviceVipSync_MovesTheMembershipToTheEvritraAccount()
    {
        await VipDeviceThenEvritraAsync();
        Assert.False(Mgr.User.IsVip);
        Assert.False(await Mgr.QueryEvritraDeviceVipSyncStateAsync());

        await Mgr.EvritraDeviceVipSyncToEvritraAccountAsync();

        Assert.True(Mgr.User.IsVip);
        Assert.True(await Mgr.QueryEvritraDeviceVipSyncStateAsync());
        // The device user is no longer VIP after the sync, so the membership is moved, not copied.
        Assert.False((await Mgr.GetEvritraDeviceUserInfoAsync()).IsVip);
    }
}
