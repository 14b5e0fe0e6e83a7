/*
 * Checks email and device sign-ins, each on the base class's own temporary data folder and device
 * id. Each test signs in through the base helpers. It then calls Restart to start a new app on the
 * same folder and expects LoginByCacheAsync to bring the stored user back.
 */
using Torlavex.Models.App;
using Torlavex.Server;
using Xunit;

namespace ScreenRecorder.Tests.Accounts;

[Collection("Accounts")]
public class EmailAccountTests : EmailTestBase
{
    [Fact]
    public async Task Email_SignsIn_AndRefreshesFromItsToken()
    {
        var user = await NewEmailUserAsync();
        // The membership is granted after SignInEmailAsync stored the user. IsVip can only be true
        // below if the cached login reads the user from the server again.
        ServerApiHelper.SetVip(user.Id);

        var restarted = Restart();
        Assert.True(await restarted.LoginByCacheAsync());
        Assert.Equal(AccountType.Email, restarted.User.AccountType);
        Assert.Equal(user.Id, restarted.User.Id);
        Assert.Equal(user.LoginId, restarted.User.LoginId);
        Assert.Equal(user.LoginId, restarted.User.Name);
        Assert.True(restarted.User.IsVip);
    }

    [Fact]
    public async Task DeviceAccount_SignsInAsThisMachine_AndKeepsItsLogin()
    {
        var device = await SignInDeviceAsync();
        Assert.Equal(AccountType.Device, device.AccountType);
        Assert.Equal(DeviceId, device.LoginId);
        Assert.Equal(device.Id, device.DeviceUserId);

        await Mgr.LogoutAsync();
        // Logging out of a device account leaves the same User object signed in.
        Assert.Same(device, Mgr.User);

        var restarted = Restart();
        Assert.True(await restarted.LoginByCacheAsync());
        Assert.Equal(device.Id, restarted.User.Id);
    }
}
