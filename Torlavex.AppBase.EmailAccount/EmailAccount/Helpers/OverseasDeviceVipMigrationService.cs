/*
 * Moves a device account's VIP membership onto the logged-in email account. RunAsync lets one run
 * proceed at a time. Each run validates both accounts and fetches fresh users, asks the caller to
 * confirm, then prepares again and checks that the device is unchanged. It then submits a bind
 * request and keeps it in _pending. If the outcome is unclear (a timeout, an exception, or a
 * status of 408 or 500 and up), _pending stays set, and the next RunAsync resolves it instead of
 * binding again. Finished memberships are kept in _completed, so later runs for them only refresh
 * the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Account.Helpers;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;

namespace Torlavex.AppBase.EmailAccount.Helpers
{
    internal class OverseasDeviceVipMigrationService
    {
        /// <summary>
        /// The count is 1 and RunAsync waits with a zero timeout, so a concurrent call returns Busy
        /// immediately instead of queueing.
        /// </summary>
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Confirmed attempts, kept in memory and matched with SameMembership: device id, device
        /// login id, VIP start, VIP expiry and VIP type.
        /// </summary>
        private readonly List<Attempt> _completed = new List<Attempt>();
        private readonly IAccountManager _account;
        /// <summary>
        /// Holds a bind whose outcome is not yet known. It is cleared only on a definite failure or
        /// on completion, and while it is set no new bind is submitted.
        /// </summary>
        private Attempt _pending;
        /// <summary>
        /// The limit that AwaitOperationAsync applies to every server call made here.
        /// </summary>
        protected virtual TimeSpan OperationTimeout => TimeSpan.FromSeconds(20);

        internal OverseasDeviceVipMigrationService(IAccountManager account)
        {
            _account = account ?? throw new ArgumentNullException(nameof(account));
        }

        internal async Task<OverseasDeviceVipMigrationResult> RunAsync(Func<OverseasDeviceVipMigrationTarget, Task<bool>> confirm)
        {
            if (confirm is null) throw new ArgumentNullException(nameof(confirm));
            // This return comes before the try, so the finally's Release runs only when the gate
            // was actually taken. If an exception escapes the body, the outer catch returns
            // Pending when an attempt is recorded and Failed otherwise.
            if (!await _gate.WaitAsync(0)) return Result(OverseasDeviceVipMigrationStatus.Busy);
            try
            {
                // An unresolved earlier bind is handled first and the caller is not asked to
                // confirm, so a second call never submits a duplicate bind.
                if (_pending != null) return await ResolvePendingAsync();
                var preparation = await PrepareAsync();
                if (preparation.Result != null) return preparation.Result;
                var attempt = preparation.Attempt;
                if (!await confirm(attempt.Target)) return Result(OverseasDeviceVipMigrationStatus.Cancelled);
                // Confirmation can take a while, and the user may have logged out or switched
                // accounts in the meantime.
                if (!attempt.MatchesCurrent(_account)) return Result(OverseasDeviceVipMigrationStatus.AccountChanged);
                // The second preparation fetches both users again and passes the confirmed
                // attempt. It stops with DeviceChanged if the device's id or login id differs from
                // what the user agreed to.
                var prepared = await PrepareAsync(attempt);
                if (!attempt.MatchesCurrent(_account))
                    return Result(OverseasDeviceVipMigrationStatus.AccountChanged);
                if (prepared.Result != null) return prepared.Result;
                attempt = prepared.Attempt;
                // Set before submitting, so a timeout or unexpected exception below leaves the
                // attempt pending rather than lost.
                _pending = attempt;
                try
                {
                    // The task is stored on the attempt, so a later ResolvePendingAsync can read
                    // the same request even after a timeout here.
                    attempt.Submission = SubmitAsync(new G_BindEmailParams
                    {
                        DeviceUserId = prepared.Device.Token,
                        BindUserId = attempt.User.Token
                    });
                    // A timeout throws TimeoutException, which the general catch logs before
                    // resolving the pending attempt. RequestNotSentException means nothing reached
                    // the server, so the attempt is dropped and the result is Failed.
                    var response = await AwaitOperationAsync(attempt.Submission);
                    if (response?.IsOk == true)
                        return await CompleteAsync(attempt);
                }
                catch (RequestNotSentException ex) { Log(ex); _pending = null; return Result(OverseasDeviceVipMigrationStatus.Failed); }
                catch (Exception ex) { Log(ex); }
                // Reached on a non-OK reply or on a logged exception. The status code decides
                // between Failed and Pending.
                return await ResolvePendingAsync();
            }
            catch (Exception ex) { Log(ex); return Result(_pending == null ? OverseasDeviceVipMigrationStatus.Failed : OverseasDeviceVipMigrationStatus.Pending); }
            finally { _gate.Release(); }
        }

        /// <summary>
        /// Returns either a stop Result, or an Attempt with the device user. The account is checked
        /// again after each await. For example, if the account switches during the target fetch,
        /// IsCurrent fails and the result is AccountChanged.
        /// </summary>
        private async Task<Preparation> PrepareAsync(Attempt expected = null)
        {
            var current = _account.User;
            if (!_account.IsLogin || current?.AccountType != AccountType.Email)
                return Preparation.Stop(OverseasDeviceVipMigrationStatus.NotEmailAccount);
            if (string.IsNullOrWhiteSpace(current.Id) || string.IsNullOrWhiteSpace(current.LoginId) || string.IsNullOrWhiteSpace(current.Token) ||
                _account.GetAccount(AccountType.Email.ToString()) == null)
                return Preparation.Stop(OverseasDeviceVipMigrationStatus.InvalidAccount);
            if (_account.GetAccount(AccountType.Device.ToString()) == null)
                return Preparation.Stop(OverseasDeviceVipMigrationStatus.DeviceAccountNotRegistered);

            var target = CopyTarget(current);
            var freshTarget = await AwaitOperationAsync(GetTargetUserAsync(target));
            if (!IsCurrent(target)) return Preparation.Stop(OverseasDeviceVipMigrationStatus.AccountChanged);
            // The fresh target must have the same id, login id and type, a token, and no offline
            // time.
            if (!MatchesTarget(target, freshTarget) || string.IsNullOrWhiteSpace(freshTarget.Token) ||
                freshTarget.OfflineTime != null)
                return Preparation.Stop(OverseasDeviceVipMigrationStatus.InvalidAccount);

            var device = await AwaitOperationAsync(GetDeviceUserAsync());
            if (!IsCurrent(target)) return Preparation.Stop(OverseasDeviceVipMigrationStatus.AccountChanged);
            if (!ValidDevice(device)) return Preparation.Stop(OverseasDeviceVipMigrationStatus.DeviceVipUnavailable);
            if (Same(device.Id, freshTarget.Id)) return Preparation.Stop(OverseasDeviceVipMigrationStatus.SameAccount);

            var freshAttempt = new Attempt(CopyTarget(freshTarget), device);
            // Only the second preparation passes an expected attempt.
            if (expected != null && !expected.SameSource(freshAttempt))
                return Preparation.Stop(OverseasDeviceVipMigrationStatus.DeviceChanged);
            // A membership migrated before goes back to a different target as AlreadyBound. For
            // the same target it only refreshes, and the device's current VIP flags are not
            // checked.
            var remembered = _completed.LastOrDefault(p => p.SameMembership(freshAttempt));
            if (remembered != null)
            {
                if (!MatchesTarget(remembered.User, freshTarget))
                    return Preparation.Stop(OverseasDeviceVipMigrationStatus.AlreadyBound);
                return new Preparation { Result = await RefreshAsync(remembered) };
            }
            // Trial VIP is treated as no VIP.
            if (!device.IsVip || device.IsTrialVip)
                return Preparation.Stop(OverseasDeviceVipMigrationStatus.DeviceVipUnavailable);
            return new Preparation { Attempt = freshAttempt, Device = device };
        }

        private async Task<OverseasDeviceVipMigrationResult> ResolvePendingAsync()
        {
            var attempt = _pending;
            G_BindEmailResult response = null;
            // Only a submission that has already finished is read. One still running, or a missing
            // one, ends as Pending.
            if (attempt.Submission?.IsCompleted == true)
            {
                try { response = await attempt.Submission; }
                catch (RequestNotSentException) { _pending = null; return Result(OverseasDeviceVipMigrationStatus.Failed); }
                catch (Exception ex) { Log(ex); }
                if (response?.IsOk == true)
                    return await CompleteAsync(attempt);
            }

            // Preserve pending only for unknown/network-ambiguous states and retryable server responses.
            if (response != null
                && response.StatusCode >= 200
                && response.StatusCode < 500
                && response.StatusCode != 408)
            {
                // With a StatusCode of 404, the attempt is dropped and Failed carries its MsgCode.
                // With 408, 500 or a faulted task (response null), the attempt is kept and the
                // result is Pending.
                _pending = null;
                return Result(OverseasDeviceVipMigrationStatus.Failed, response.MsgCode);
            }
            return Result(OverseasDeviceVipMigrationStatus.Pending, response?.MsgCode);
        }

        private async Task<OverseasDeviceVipMigrationResult> CompleteAsync(Attempt attempt)
        {
            // Requires the task to have run to completion with IsOk.
            if (!attempt.HasConfirmedResponse)
                return Result(OverseasDeviceVipMigrationStatus.Pending);
            // A membership is recorded and tracked only once, even if it is confirmed more than
            // once.
            if (!_completed.Any(p => p.SameMembership(attempt)))
            {
                _completed.Add(attempt);
                OverseasVipMigrationEx.TrackAction("迁移成功");
            }
            // Cleared only when this attempt is the pending one. A remembered attempt passed
            // through RefreshAsync leaves an unrelated pending attempt untouched.
            if (ReferenceEquals(_pending, attempt)) _pending = null;
            return await RefreshAsync(attempt);
        }

        /// <summary>
        /// Succeeded requires the same account, a matching online VIP target, and, after the
        /// update, an account user that is VIP with an empty VipDeviceUserId. Any shortfall or
        /// exception gives SucceededRefreshPending. Submission.Result is read directly because
        /// every attempt reaching here has passed HasConfirmedResponse.
        /// </summary>
        private async Task<OverseasDeviceVipMigrationResult> RefreshAsync(Attempt attempt)
        {
            try
            {
                if (attempt.MatchesCurrent(_account))
                {
                    var refreshed = await AwaitOperationAsync(GetTargetUserAsync(attempt.User));
                    if (attempt.MatchesCurrent(_account)
                        && MatchesTarget(attempt.User, refreshed)
                        && !refreshed.OfflineTime.HasValue
                        && refreshed.IsVip)
                    {
                        // The account is checked again after the update, because UpdateUser
                        // replaces the user that the final check reads.
                        _account.UpdateUser(refreshed);
                        if (attempt.MatchesCurrent(_account)
                            && _account.User.IsVip
                            && string.IsNullOrWhiteSpace(_account.User.VipDeviceUserId))
                            return Result(OverseasDeviceVipMigrationStatus.Succeeded, attempt.Submission.Result.MsgCode);
                    }
                }
            }
            catch (Exception ex) { Log(ex); }
            return Result(OverseasDeviceVipMigrationStatus.SucceededRefreshPending, attempt.Submission.Result.MsgCode);
        }

        /// <summary>
        /// Virtual hooks for the server calls, so they can be replaced in a subclass.
        /// </summary>
        protected virtual Task<User> GetDeviceUserAsync() => _account.GetTorlavexDeviceUserInfoOverseasAsync();
        /// <summary>
        /// A non-OK reply throws. The user is rebuilt from the server data with local display
        /// fields copied over, and its type is forced to Email.
        /// </summary>
        protected virtual async Task<User> GetTargetUserAsync(User user)
        {
            var response = await ServerApiHelper.G_TokenLoginAsync(
                new G_TokenLoginParams { AccessToken = user.Token }, AppManager.Current.ServerAppConfig);
            if (response?.IsOk != true)
                throw new InvalidOperationException("Overseas target account query failed.");
            var target = response.Data.ApiUserInfo2AccountUser_G();
            target.LoginId = user.LoginId;
            target.AccountType = AccountType.Email;
            target.AccountTypeName = AccountType.Email.ToString();
            target.Name = user.Name;
            target.Avatar = user.Avatar;
            target.AccountTypeImage = user.AccountTypeImage;
            target.DeviceId = user.DeviceId;
            target.DeviceUserId = user.DeviceUserId;
            target.Tag = user.Tag;
            target.UpdateTime = DateTime.Now;
            return target;
        }

        protected virtual Task<G_BindEmailResult> SubmitAsync(G_BindEmailParams parameters)
        {
            ServerAppConfig config;
            // A failure before the API is called becomes RequestNotSentException, the only error
            // that RunAsync treats as definitely not sent.
            try { config = AppManager.Current.ServerAppConfig; }
            catch (Exception ex) { throw new RequestNotSentException(ex); }
            return ServerApiHelper.G_BindEmailAsync(parameters, config);
        }

        /// <summary>
        /// Races the operation against a delay. On timeout the operation keeps running, and a
        /// continuation reads its exception if it faults, so the fault is observed. On success the
        /// timer is cancelled, and awaiting passes on the result or exception.
        /// </summary>
        private async Task<T> AwaitOperationAsync<T>(Task<T> operation)
        {
            using var delay = new CancellationTokenSource();
            var completed = await Task.WhenAny(operation, Task.Delay(OperationTimeout, delay.Token));
            if (!ReferenceEquals(completed, operation))
            {
                operation.ContinueWith(
                    t => { _ = t.Exception; },
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously
                        | TaskContinuationOptions.NotOnCanceled
                        | TaskContinuationOptions.NotOnRanToCompletion,
                    TaskScheduler.Default);
                throw new TimeoutException("Overseas membership operation timed out.");
            }
            delay.Cancel();
            return await operation;
        }
        private bool IsCurrent(User user) => _account.IsLogin && MatchesTarget(user, _account.User);
        private static bool ValidDevice(User user) => user?.AccountType == AccountType.Device && user.OfflineTime == null &&
            !string.IsNullOrWhiteSpace(user.Id) && !string.IsNullOrWhiteSpace(user.LoginId) &&
            !string.IsNullOrWhiteSpace(user.Token);
        private static bool Same(string left, string right) => string.Equals(left, right, StringComparison.Ordinal);
        /// <summary>
        /// A blank AccountTypeName on the actual user counts as "Email". For example, an expected
        /// "Email" matches an actual "". Only the actual side gets this default.
        /// </summary>
        private static bool MatchesTarget(User expected, User actual) => actual?.AccountType == AccountType.Email && Same(expected.Id, actual.Id) &&
            Same(expected.LoginId, actual.LoginId) && Same(expected.AccountTypeName, string.IsNullOrWhiteSpace(actual.AccountTypeName) ? AccountType.Email.ToString() : actual.AccountTypeName);
        private static OverseasDeviceVipMigrationResult Result(OverseasDeviceVipMigrationStatus status, int? code = null) =>
            new OverseasDeviceVipMigrationResult(status, code);
        /// <summary>
        /// Logger failures are swallowed, so logging inside catch blocks cannot throw.
        /// </summary>
        private static void Log(Exception ex) { try { Torlavex.Common.TorlavexDev.Logger.Error(ex); } catch { } }
        /// <summary>
        /// Builds a new User, so later changes to the source object do not alter the snapshot used
        /// for comparisons.
        /// </summary>
        private static User CopyTarget(User user) => new User
        {
            Id = user.Id,
            LoginId = user.LoginId,
            AccountType = user.AccountType,
            AccountTypeName = string.IsNullOrWhiteSpace(user.AccountTypeName) ? AccountType.Email.ToString() : user.AccountTypeName,
            Token = user.Token,
            Name = user.Name,
            Avatar = user.Avatar,
            AccountTypeImage = user.AccountTypeImage,
            DeviceId = user.DeviceId,
            DeviceUserId = user.DeviceUserId,
            Tag = user.Tag
        };

        private sealed class Preparation { internal Attempt Attempt; internal User Device; internal OverseasDeviceVipMigrationResult Result; internal static Preparation Stop(OverseasDeviceVipMigrationStatus status) => new Preparation { Result = OverseasDeviceVipMigrationService.Result(status) }; }
        /// <summary>
        /// Holds the target snapshot and the device's identity and VIP period at preparation time.
        /// A renewed membership on the same device differs in SameMembership but not in SameSource.
        /// </summary>
        private sealed class Attempt
        {
            internal readonly User User;
            internal readonly OverseasDeviceVipMigrationTarget Target;
            private readonly string _deviceUserId;
            private readonly string _deviceLoginId;
            private readonly DateTime? _vipStart;
            private readonly DateTime? _vipExpiry;
            private readonly VipType _vipType;
            internal bool HasConfirmedResponse => Submission?.Status == TaskStatus.RanToCompletion && Submission.Result?.IsOk == true;
            internal Task<G_BindEmailResult> Submission;

            internal Attempt(User target, User device)
            {
                User = target;
                Target = new OverseasDeviceVipMigrationTarget(target.Id, target.LoginId, target.Name);
                _deviceUserId = device.Id;
                _deviceLoginId = device.LoginId;
                _vipStart = device.VipStartTime;
                _vipExpiry = device.VipExpiredTime;
                _vipType = device.VipType;
            }

            internal bool MatchesCurrent(IAccountManager account)
                => account.IsLogin && OverseasDeviceVipMigrationService.MatchesTarget(User, account.User);
            internal bool SameSource(Attempt other) => Same(_deviceUserId, other._deviceUserId) && Same(_deviceLoginId, other._deviceLoginId);
            internal bool SameMembership(Attempt other) => SameSource(other) && _vipStart == other._vipStart && _vipExpiry == other._vipExpiry && _vipType == other._vipType;
        }
    }
}
