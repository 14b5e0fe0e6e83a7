/*
 * Drives the overseas membership migration, which moves a device user's VIP to an email account.
 * The tests sign in the device, mark it VIP on the server, and register and sign in an email user.
 * They then run the service with a confirm callback that agrees and compare the returned Status. A
 * subclass holds back the bind submission to check the Pending state. A DispatchProxy stands in
 * for the provider's login window and dialog in the paid-order test.
 */
using System.Reflection;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.EmailAccount.Helpers;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using Xunit;
using Status = Torlavex.AppBase.Account.OverseasDeviceVipMigrationStatus;

namespace ScreenRecorder.Tests.Accounts;

[Collection("Accounts")]
public class OverseasVipMigrationTests : EmailTestBase
{
    private static Task<bool> Yes(OverseasDeviceVipMigrationTarget target) => Task.FromResult(true);

    /// <summary>
    /// Fetches the service for the current manager on each call and returns only the run's Status.
    /// </summary>
    private async Task<Status> RunAsync() => (await OverseasVipMigrationEx.GetService(Mgr).RunAsync(Yes)).Status;

    [Fact]
    public async Task Migration_MovesTheDeviceVipToTheEmailAccount_AndNotAgainElsewhere()
    {
        ServerApiHelper.SetVip((await SignInDeviceAsync()).Id);
        var target = await NewEmailUserAsync();

        Assert.Equal(Status.Succeeded, await RunAsync());
        Assert.Equal(target.Id, Mgr.User.Id);
        Assert.True(Mgr.User.IsVip);
        // The device user loses its membership once it has been moved.
        Assert.False((await Mgr.GetTorlavexDeviceUserInfoOverseasAsync()).IsVip);

        await NewEmailUserAsync();
        Assert.Equal(Status.AlreadyBound, await RunAsync());
        // A second email account gets AlreadyBound, and the test expects it to stay without VIP.
        Assert.False(Mgr.User.IsVip);
    }

    [Fact]
    public async Task Migration_Refuses_ANonEmailAccount_ADeviceWithoutVip_AndTheDeviceUserItself()
    {
        var device = await SignInDeviceAsync();
        // The signed-in user is still the device account, which is not an email account.
        Assert.Equal(Status.NotEmailAccount, await RunAsync());

        await NewEmailUserAsync();
        Assert.Equal(Status.DeviceVipUnavailable, await RunAsync());

        ServerApiHelper.SetVip(device.Id);
        // Stores a user with the device user's id and token but typed as Email. The email-account
        // check passes, and the run reaches the same-account case.
        Mgr.UpdateUser(new User { Id = device.Id, LoginId = NewEmail(), Token = device.Token, AccountType = AccountType.Email });
        Assert.Equal(Status.SameAccount, await RunAsync());
    }

    [Fact]
    public async Task Migration_StaysPendingUntilTheBindAnswers()
    {
        ServerApiHelper.SetVip((await SignInDeviceAsync()).Id);
        await NewEmailUserAsync();
        var service = new HeldSubmissionService(Mgr);

        Assert.Equal(Status.Pending, (await service.RunAsync(Yes)).Status);
        // A second run while the bind is still held back also reports Pending.
        Assert.Equal(Status.Pending, (await service.RunAsync(Yes)).Status);
        service.Release.SetResult();
        await service.Submission;
        Assert.Equal(Status.Succeeded, (await service.RunAsync(Yes)).Status);
        Assert.True(Mgr.User.IsVip);
    }

    [Fact]
    public async Task PaidOrder_OffersTheMigration_OnlyForTheDeviceUsersOwnPaidOrder()
    {
        var device = await SignInDeviceAsync();
        ServerApiHelper.SetVip(device.Id);
        await SignInDeviceAsync();
        var other = Guid.NewGuid().ToString("N");
        ServerApiHelper.SetOrderPaid(other, "someone-else");
        // The device user's own id serves as the order id, paid by that user. "unpaid" was never
        // marked paid and the other order was paid by someone else, so only the last call below
        // offers the migration.
        ServerApiHelper.SetOrderPaid(device.Id, device.Id);

        Mgr.EnableVipMigrationPrompt(DispatchProxy.Create<IDeviceVipMigrationProvider, DialogOutcomeProvider>());
        Assert.Null(await Mgr.OnPaidOrderAsync("unpaid", PayType.WeChat));
        Assert.Null(await Mgr.OnPaidOrderAsync(other, PayType.WeChat));
        Assert.Equal(DeviceVipMigrationOutcome.Completed, await Mgr.OnPaidOrderAsync(device.Id, PayType.WeChat));
    }

    /// <summary>Holds the real bind back until released, past the operation timeout.</summary>
    private sealed class HeldSubmissionService : OverseasDeviceVipMigrationService
    {
        public readonly TaskCompletionSource Release = new();
        public Task<G_BindEmailResult> Submission;

        public HeldSubmissionService(IAccountManager accountManager) : base(accountManager)
        {
        }

        protected override TimeSpan OperationTimeout => TimeSpan.FromMilliseconds(500);

        protected override Task<G_BindEmailResult> SubmitAsync(G_BindEmailParams parameters) => Submission = HoldAsync(parameters);

        private async Task<G_BindEmailResult> HoldAsync(G_BindEmailParams parameters)
        {
            await Release.Task;
            return await base.SubmitAsync(parameters);
        }
    }

    /// <summary>
    /// The overseas provider with its two WPF steps (the email login window and the migration
    /// dialog) taken as done. Built as a proxy, since the interface's Window parameters cannot be
    /// named here.
    /// </summary>
    public class DialogOutcomeProvider : DispatchProxy
    {
        /// <summary>
        /// Both window-backed steps report success at once. Every other call goes to the real
        /// overseas provider.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            nameof(IDeviceVipMigrationProvider.EnsureTargetAccountAsync) => Task.FromResult(true),
            nameof(IDeviceVipMigrationProvider.ShowMigrationAsync) => Task.FromResult(DeviceVipMigrationOutcome.Completed),
            _ => method.Invoke(OverseasDeviceVipMigrationProvider.Instance, args),
        };
    }
}
