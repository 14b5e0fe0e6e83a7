/*
 * Drives the device-to-Evritra membership migration service and the paid-order prompt that wraps
 * it. Tests get the service from EvritraVipMigrationEx.GetService or from a subclass that holds
 * back its server submission. Each run gets a confirm callback whose result says whether to go on,
 * and the test reads the run's Status. The paid-order test swaps the provider's dialog for a fixed
 * outcome through a DispatchProxy. The last test checks RateLimiter on its own.
 */
using System.Reflection;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.EvritraAccount.Helpers;
using Torlavex.Common.Utils;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using Xunit;
using Status = Torlavex.AppBase.Account.EvritraDeviceVipMigrationStatus;

namespace ScreenRecorder.Tests.Accounts;

[Collection("Accounts")]
public class EvritraVipMigrationTests : EvritraTestBase
{
    private static Task<bool> Yes(EvritraDeviceVipMigrationTarget target) => Task.FromResult(true);

    [Fact]
    public async Task Run_StopsWhenBusy_OrWhenTheAccountOrDeviceChangesWhileConfirming()
    {
        await VipDeviceThenEvritraAsync();
        var service = EvritraVipMigrationEx.GetService(Mgr);

        EvritraDeviceVipMigrationResult overlapping = null;
        // The confirm callback starts a second run while the first is still waiting on it, so the
        // second run gets Busy. The callback then returns false, which ends the first run as
        // Cancelled.
        var first = await service.RunAsync(async _ => { overlapping = await service.RunAsync(Yes); return false; });
        Assert.Equal(Status.Cancelled, first.Status);
        Assert.Equal(Status.Busy, overlapping.Status);

        SignInAs("evritra-b");
        // The confirm callback signs in the "evritra-b" account. When the run resumes, the
        // signed-in account differs from the one it began with.
        Assert.Equal(Status.AccountChanged, (await service.RunAsync(_ => Mgr.LoginAsync())).Status);

        var changed = await service.RunAsync(_ =>
        {
            Mgr.SetTestEvritraDeviceId(DeviceId + "-new");
            return Task.FromResult(true);
        });
        Assert.Equal(Status.DeviceChanged, changed.Status);
    }

    [Fact]
    public async Task Run_StaysPendingUntilTheSubmissionAnswers_ThenRefusesTheSameMembershipElsewhere()
    {
        var device = await VipDeviceThenEvritraAsync();
        var service = new HeldSubmissionService(Mgr);

        // The submission waits on Release, which outlasts the 500 ms operation timeout, so the run
        // reports Pending instead of failing.
        Assert.Equal(Status.Pending, (await service.RunAsync(Yes)).Status);
        service.Release.SetResult();
        await service.Submission;
        Assert.Equal(Status.Succeeded, (await service.RunAsync(Yes)).Status);
        Assert.True(Mgr.User.IsVip);

        SignInAs("evritra-b");
        Assert.True(await Mgr.LoginAsync());
        // The membership is already bound to the first account, so the second Evritra account is
        // refused.
        Assert.Equal(Status.AlreadyBound, (await service.RunAsync(Yes)).Status);

        // A new membership, but the server has the device synced to the first account only.
        ServerApiHelper.SetVip(device.Id);
        Assert.Equal(Status.SyncConditionNotMet, (await service.RunAsync(Yes)).Status);
    }

    [Fact]
    public async Task PaidOrder_RunsTheEnabledProviderOncePerOrder_UnlessDeferred()
    {
        await Mgr.LoginWithEvritraDeviceAsync();
        ServerApiHelper.SetVip(Mgr.User.Id);
        await Mgr.LoginWithEvritraDeviceAsync();
        // No migration provider is enabled yet, so a paid order yields null.
        Assert.Null(await Mgr.OnPaidOrderAsync("order-1", PayType.WeChat));

        var provider = DispatchProxy.Create<IDeviceVipMigrationProvider, DialogOutcomeProvider>();
        var dialog = (DialogOutcomeProvider)(object)provider;
        dialog.Outcome = DeviceVipMigrationOutcome.Deferred;
        Mgr.EnableVipMigrationPrompt(provider);
        Assert.Equal(DeviceVipMigrationOutcome.Deferred, await Mgr.OnPaidOrderAsync("order-1", PayType.WeChat));
        Assert.Equal(AccountType.Evritra, Mgr.User.AccountType);

        dialog.Outcome = DeviceVipMigrationOutcome.Cancelled;
        await Mgr.LoginWithEvritraDeviceAsync();
        Assert.Equal(DeviceVipMigrationOutcome.Cancelled, await Mgr.OnPaidOrderAsync("order-1", PayType.WeChat));
        await Mgr.LoginWithEvritraDeviceAsync();
        // The same order id runs the provider only once, so asking again gives null. A new order
        // id runs it again.
        Assert.Null(await Mgr.OnPaidOrderAsync("order-1", PayType.WeChat));
        Assert.Equal(DeviceVipMigrationOutcome.Cancelled, await Mgr.OnPaidOrderAsync("order-2", PayType.WeChat));

        await Mgr.LoginWithEvritraDeviceAsync();
        Mgr.DisableEvritraVipMigrationPrompt();
        Assert.Null(await Mgr.OnPaidOrderAsync("order-3", PayType.WeChat));
    }

    [Fact]
    public async Task RateLimiter_AllowsMaxRequestsPerKeyWithinTheWindow()
    {
        // Allows at most 2 requests per key in any 300 ms. The third "a" is refused, "b" is
        // counted on its own, and after a 400 ms wait "a" is allowed again.
        var limiter = new RateLimiter(2, TimeSpan.FromMilliseconds(300));
        Assert.True(limiter.CheckRequest("a"));
        Assert.True(limiter.CheckRequest("a"));
        Assert.False(limiter.CheckRequest("a"));
        Assert.True(limiter.CheckRequest("b"));
        await Task.Delay(400);
        Assert.True(limiter.CheckRequest("a"));
    }

    /// <summary>Holds the real submission back until released, past the operation timeout.</summary>
    private sealed class HeldSubmissionService : EvritraDeviceVipMigrationService
    {
        public readonly TaskCompletionSource Release = new();
        public Task<ApiCommonResult> Submission;

        public HeldSubmissionService(IAccountManager accountManager) : base(accountManager)
        {
        }

        protected override TimeSpan OperationTimeout => TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Keeps the started task in Submission so the test can await the real submission after
        /// releasing it.
        /// </summary>
        protected override Task<ApiCommonResult> SubmitAsync(EvritraVipSyncParams parameters) => Submission = HoldAsync(parameters);

        private async Task<ApiCommonResult> HoldAsync(EvritraVipSyncParams parameters)
        {
            await Release.Task;
            return await base.SubmitAsync(parameters);
        }
    }

    /// <summary>
    /// The Evritra provider with its WPF dialog replaced by a fixed outcome. Built as a proxy,
    /// since the interface's Window parameters cannot be named here.
    /// </summary>
    public class DialogOutcomeProvider : DispatchProxy
    {
        public DeviceVipMigrationOutcome Outcome;

        /// <summary>
        /// Only ShowMigrationAsync is answered here, with Outcome. Every other interface call goes
        /// to the real provider instance.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == nameof(IDeviceVipMigrationProvider.ShowMigrationAsync)
                ? Task.FromResult(Outcome)
                : method.Invoke(EvritraDeviceVipMigrationProvider.Instance, args);
    }
}
