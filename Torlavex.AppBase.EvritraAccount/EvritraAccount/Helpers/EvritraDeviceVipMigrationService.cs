/*
 * Moves the VIP membership held by the device-level account onto the logged-in Evritra account,
 * allowing one run at a time. RunAsync prepares by checking the account, the device and the
 * server's sync condition. It then asks the caller to confirm, repeats the preparation, and
 * submits a sync request carrying the device token. A submission whose outcome is still unknown
 * stays in _pending, and later runs only resolve it instead of sending again. Confirmed
 * submissions are kept in _completed, so a repeated run for the same membership only refreshes the
 * user. Each network step is bounded by AwaitOperationAsync, and the account is compared again
 * after each await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torlavex.AppBase.Account;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;

namespace Torlavex.AppBase.EvritraAccount.Helpers
{
    internal class EvritraDeviceVipMigrationService
    {
        /// <summary>
        /// Applies to each awaited operation separately, so a run with several calls can take
        /// several times this long; virtual so a subclass can change it.
        /// </summary>
        protected virtual TimeSpan OperationTimeout => TimeSpan.FromSeconds(20);

        private readonly IAccountManager _account;
        /// <summary>
        /// One permit, taken with WaitAsync(0) in RunAsync, so a concurrent call gets Busy at once
        /// instead of queuing.
        /// </summary>
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Attempts whose submission finished with IsOk; entries without a confirmed response are
        /// pruned before each use.
        /// </summary>
        private readonly List<Attempt> _completed = new List<Attempt>();
        /// <summary>
        /// Attempt whose request may have reached the server but whose outcome is not yet known;
        /// while it is set, RunAsync never submits again.
        /// </summary>
        private Attempt _pending;

        internal EvritraDeviceVipMigrationService(IAccountManager account)
        {
            _account = account ?? throw new ArgumentNullException(nameof(account));
        }

        /// <summary>
        /// confirm receives the target and returns false to cancel; the result is a status, and
        /// exceptions are turned into Failed or Pending rather than thrown.
        /// </summary>
        internal async Task<EvritraDeviceVipMigrationResult> RunAsync(Func<EvritraDeviceVipMigrationTarget, Task<bool>> confirm)
        {
            if (confirm == null) throw new ArgumentNullException(nameof(confirm));
            if (!await _gate.WaitAsync(0)) return Result(EvritraDeviceVipMigrationStatus.Busy);
            try
            {
                // Resolving the earlier attempt first keeps a second sync from being sent while
                // the first may still succeed on the server.
                if (_pending != null) return await ResolvePendingAsync();

                var prepared = await PrepareAsync();
                if (prepared.Result != null) return prepared.Result;
                var attempt = prepared.Attempt;

                if (!await confirm(attempt.Target)) return Result(EvritraDeviceVipMigrationStatus.Cancelled);
                // Confirmation can take any amount of time, so the account is checked again and
                // preparation is repeated with the first attempt as the expected device.
                if (!attempt.MatchesCurrent(_account)) return Result(EvritraDeviceVipMigrationStatus.AccountChanged);

                var prepared2 = await PrepareAsync(attempt);
                // Checked before prepared2.Result so an account switch during the second
                // preparation reports AccountChanged.
                if (!attempt.MatchesCurrent(_account)) return Result(EvritraDeviceVipMigrationStatus.AccountChanged);
                if (prepared2.Result != null) return prepared2.Result;
                if (!attempt.SameSource(prepared2.Attempt)) return Result(EvritraDeviceVipMigrationStatus.DeviceChanged);
                // The fresh attempt carries the device's latest VIP fields, which later drive
                // SameMembership.
                attempt = prepared2.Attempt;

                var device = prepared2.Device;
                // Set before submitting so a timeout or exception leaves the attempt for later
                // runs to resolve.
                _pending = attempt;
                try
                {
                    attempt.Submission = SubmitAsync(new EvritraVipSyncParams
                    {
                        AccessToken = device.Token,
                        EvritraId = attempt.Target.EvritraId
                    });
                    // On timeout a TimeoutException lands in the general catch below, while
                    // Submission keeps running and is inspected on a later run.
                    var response = await AwaitOperationAsync(attempt.Submission);
                    if (response?.IsOk == true) return await CompleteAsync(attempt);
                }
                catch (RequestNotSentException ex)
                {
                    // Nothing reached the server, so clearing _pending lets the next run submit
                    // again.
                    Log(ex);
                    _pending = null;
                    return Result(EvritraDeviceVipMigrationStatus.Failed);
                }
                catch (Exception ex)
                {
                    Log(ex);
                }
                // A non-OK response or any other exception is classified by ResolvePendingAsync as
                // Failed or Pending.
                return await ResolvePendingAsync();
            }
            catch (Exception ex)
            {
                Log(ex);
                // Failures during preparation, such as a failed sync query or a timeout, happen
                // while _pending is null and so give Failed; a failure after submission gives
                // Pending.
                return Result(_pending == null ? EvritraDeviceVipMigrationStatus.Failed : EvritraDeviceVipMigrationStatus.Pending);
            }
            finally
            {
                _gate.Release();
            }
        }

        /// <summary>
        /// Returns either a Preparation with Result set to stop the run, or one with Attempt and
        /// Device; expected is passed on the second pass to detect a different device.
        /// </summary>
        private async Task<Preparation> PrepareAsync(Attempt expected = null)
        {
            var current = _account.User;
            if (!_account.IsLogin || current?.AccountType != AccountType.Evritra)
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.NotEvritraAccount);
            if (string.IsNullOrWhiteSpace(current.Id) || string.IsNullOrWhiteSpace(current.LoginId))
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.InvalidAccount);
            if (_account.GetAccount(AccountType.EvritraDevice.ToString()) == null)
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.DeviceAccountNotRegistered);

            // A snapshot, so later MatchesTarget calls notice a change to _account.User during the
            // awaits.
            var target = CopyTarget(current);
            var device = await AwaitOperationAsync(GetDeviceUserAsync());
            // The device fetch is awaited, so login state is compared again afterwards.
            if (!MatchesTarget(target, _account.User) || !_account.IsLogin)
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.AccountChanged);
            if (!ValidDevice(device)) return Preparation.Stop(EvritraDeviceVipMigrationStatus.DeviceVipUnavailable);

            var attempt = new Attempt(target, device);
            if (expected != null && !expected.SameSource(attempt)) return Preparation.Stop(EvritraDeviceVipMigrationStatus.DeviceChanged);

            _completed.RemoveAll(p => !p.HasConfirmedResponse);
            // Matches the same device identity with the same VIP start, expiry and type; if it was
            // moved to this user only a refresh is done, otherwise AlreadyBound.
            var recorded = _completed.LastOrDefault(p => p.SameMembership(attempt));
            if (recorded != null)
            {
                return MatchesTarget(recorded.User, target)
                    ? new Preparation { Result = await RefreshAsync(recorded) }
                    : Preparation.Stop(EvritraDeviceVipMigrationStatus.AlreadyBound);
            }

            var condition = await ReadSyncConditionAsync(device);
            if (!attempt.MatchesCurrent(_account))
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.AccountChanged);
            // Stops when the server reports the device synced or lists any non-blank Evritra id,
            // unless the target id is listed. Example: ids ["a"] with target "b" stops; target "a"
            // continues; null ids with IsSync false continues.
            if (!ListsTarget(condition, attempt.Target.EvritraId)
                && (condition.IsSync || condition.EvritraIds?.Any(p => !string.IsNullOrWhiteSpace(p)) == true))
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.SyncConditionNotMet);
            // Trial or non-VIP devices are refused only after the sync query, so a device already
            // bound elsewhere reports SyncConditionNotMet first.
            if (!device.IsVip || device.IsTrialVip)
                return Preparation.Stop(EvritraDeviceVipMigrationStatus.DeviceVipUnavailable);

            return new Preparation { Attempt = attempt, Device = device };
        }

        /// <summary>
        /// Requires _pending to be set; an unfinished submission leaves response null and returns
        /// Pending.
        /// </summary>
        private async Task<EvritraDeviceVipMigrationResult> ResolvePendingAsync()
        {
            var attempt = _pending;
            ApiCommonResult response = null;
            if (attempt.Submission?.IsCompleted == true)
            {
                try
                {
                    response = await attempt.Submission;
                }
                catch (RequestNotSentException)
                {
                    _pending = null;
                    return Result(EvritraDeviceVipMigrationStatus.Failed);
                }
                catch (Exception ex)
                {
                    Log(ex);
                }
                if (response?.IsOk == true) return await CompleteAsync(attempt);
            }

            // A status from 200 to 499 other than 408 is a definite rejection that clears the
            // attempt. Example: 400 or a non-OK 200 gives Failed; 408, 503 or a null response
            // gives Pending.
            if (response != null
                && response.StatusCode >= 200
                && response.StatusCode < 500
                && response.StatusCode != 408)
            {
                _pending = null;
                return Result(EvritraDeviceVipMigrationStatus.Failed);
            }
            return Result(EvritraDeviceVipMigrationStatus.Pending);
        }

        private async Task<EvritraDeviceVipMigrationResult> CompleteAsync(Attempt attempt)
        {
            // Guards against recording an attempt whose response was not confirmed OK.
            if (!attempt.HasConfirmedResponse)
                return Result(EvritraDeviceVipMigrationStatus.Pending);

            _completed.RemoveAll(p => !p.HasConfirmedResponse);
            // Keeps each membership once, so the tracking action fires only once per membership.
            if (!_completed.Any(p => p.SameMembership(attempt)))
            {
                _completed.Add(attempt);
                EvritraVipMigrationEx.TrackAction("迁移成功");
            }

            // Cleared only when the attempt is the pending one, since a refresh path can complete
            // a different attempt.
            if (_pending == attempt) _pending = null;
            return await RefreshAsync(attempt);
        }

        /// <summary>
        /// Succeeded needs the account still to be the target, a fetched profile that matches and
        /// is VIP, and a stored user that is VIP with blank VipDeviceUserId; anything else,
        /// exceptions included, gives SucceededRefreshPending, because the migration itself already
        /// went through.
        /// </summary>
        private async Task<EvritraDeviceVipMigrationResult> RefreshAsync(Attempt attempt)
        {
            try
            {
                if (attempt.MatchesCurrent(_account))
                {
                    var user = await AwaitOperationAsync(GetTargetUserAsync(attempt.User));
                    if (attempt.MatchesCurrent(_account) && MatchesTarget(attempt.User, user) && user.IsVip)
                    {
                        user.OfflineTime = null;
                        _account.UpdateUser(user);
                        if (attempt.MatchesCurrent(_account) && _account.User.IsVip &&
                            string.IsNullOrWhiteSpace(_account.User.VipDeviceUserId))
                            return Result(EvritraDeviceVipMigrationStatus.Succeeded);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
            return Result(EvritraDeviceVipMigrationStatus.SucceededRefreshPending);
        }

        /// <summary>
        /// Throws on a missing or non-OK response so RunAsync's outer catch reports Failed.
        /// </summary>
        private async Task<EvritraVipSyncQueryData> ReadSyncConditionAsync(User device)
        {
            var response = await AwaitOperationAsync(QuerySyncConditionAsync(device));
            if (response?.IsOk != true) throw new InvalidOperationException("Evritra sync condition query failed.");
            return response.Data;
        }

        /// <summary>
        /// The virtual members below wrap each server and account call so a subclass can replace
        /// them.
        /// </summary>
        protected virtual Task<User> GetDeviceUserAsync() => EvritraDeviceEx.GetEvritraDeviceUserInfoAsync(_account);
        protected virtual async Task<User> GetTargetUserAsync(User user)
        {
            // Needs a registered Evritra account provider; the profile is tagged with the Evritra
            // type name so MatchesTarget compares it like the snapshot.
            var account = _account.GetAccount(AccountType.Evritra.ToString());
            if (account == null) throw new InvalidOperationException("Evritra account login is not registered.");
            var profile = await account.UpdateUserAsync(user);
            if (profile != null) profile.AccountTypeName = AccountType.Evritra.ToString();
            return profile;
        }
        protected virtual Task<EvritraVipSyncQueryResult> QuerySyncConditionAsync(User device)
        {
            return ServerApiHelper.EvritraVipSyncQueryAsync(new EvritraVipSyncQueryParams { AccessToken = device.Token }, AppManager.Current.ServerAppConfig);
        }
        /// <summary>
        /// Configuration errors are wrapped as RequestNotSentException so RunAsync knows nothing
        /// was sent and clears _pending instead of reporting Pending.
        /// </summary>
        protected virtual Task<ApiCommonResult> SubmitAsync(EvritraVipSyncParams parameters)
        {
            ServerAppConfig config;
            try
            {
                config = AppManager.Current.ServerAppConfig;
                if (config == null || string.IsNullOrWhiteSpace(config.EvritraVipSyncUrl))
                    throw new InvalidOperationException("Evritra sync configuration is missing.");
            }
            catch (Exception ex)
            {
                throw new RequestNotSentException(ex);
            }
            return ServerApiHelper.EvritraVipSyncAsync(parameters, config);
        }

        /// <summary>
        /// Races the operation against a delay without cancelling the operation. On timeout a
        /// continuation reads any later exception so it is observed; on success the delay is
        /// cancelled to free its timer.
        /// </summary>
        private async Task<T> AwaitOperationAsync<T>(Task<T> operation)
        {
            using (var delay = new CancellationTokenSource())
            {
                if (await Task.WhenAny(operation, Task.Delay(OperationTimeout, delay.Token)) != operation)
                {
                    operation.ContinueWith(t => _ = t.Exception,
                        CancellationToken.None,
                        TaskContinuationOptions.ExecuteSynchronously
                            | TaskContinuationOptions.NotOnCanceled
                            | TaskContinuationOptions.NotOnRanToCompletion,
                        TaskScheduler.Default);
                    throw new TimeoutException("Evritra membership operation timed out.");
                }
                delay.Cancel();
                return await operation;
            }
        }

        /// <summary>
        /// A usable device is an EvritraDevice user with no OfflineTime and with a non-blank id,
        /// login id and token.
        /// </summary>
        private static bool ValidDevice(User user)
        {
            return user != null && user.AccountType == AccountType.EvritraDevice
                && !user.OfflineTime.HasValue && !string.IsNullOrWhiteSpace(user.Id)
                && !string.IsNullOrWhiteSpace(user.LoginId)
                && !string.IsNullOrWhiteSpace(user.Token);
        }
        /// <summary>
        /// A null id list counts as not listed; comparison is ordinal.
        /// </summary>
        private static bool ListsTarget(EvritraVipSyncQueryData condition, string evritraId)
        {
            return condition.EvritraIds?.Contains(evritraId, StringComparer.Ordinal) == true;
        }
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.Ordinal);
        /// <summary>
        /// A blank AccountTypeName on the actual user counts as Evritra, matching the default
        /// CopyTarget gives the expected user.
        /// </summary>
        private static bool MatchesTarget(User expected, User actual)
        {
            // A null actual user gives false; expected is used without a null check.
            return actual != null
                && actual.AccountType == AccountType.Evritra
                && Same(expected.Id, actual.Id)
                && Same(expected.LoginId, actual.LoginId)
                && Same(expected.AccountTypeName, string.IsNullOrWhiteSpace(actual.AccountTypeName)
                    ? AccountType.Evritra.ToString()
                    : actual.AccountTypeName);
        }
        private static EvritraDeviceVipMigrationResult Result(EvritraDeviceVipMigrationStatus status)
        {
            return new EvritraDeviceVipMigrationResult(status);
        }
        /// <summary>
        /// Logger failures are swallowed so logging never changes a result.
        /// </summary>
        private static void Log(Exception ex)
        {
            try { Torlavex.Common.TorlavexDev.Logger.Error(ex, "Log"); } catch { }
        }
        /// <summary>
        /// Copies identity and display fields; AccountTypeName gets the same default that
        /// MatchesTarget applies to the actual user.
        /// </summary>
        private static User CopyTarget(User user)
        {
            return new User
            {
                Id = user.Id,
                LoginId = user.LoginId,
                AccountType = user.AccountType,
                AccountTypeName = string.IsNullOrWhiteSpace(user.AccountTypeName)
                    ? AccountType.Evritra.ToString()
                    : user.AccountTypeName,
                Name = user.Name,
                Token = user.Token,
                Avatar = user.Avatar,
                AccountTypeImage = user.AccountTypeImage,
                Tag = user.Tag,
                DeviceId = user.DeviceId,
                DeviceUserId = user.DeviceUserId
            };
        }

        /// <summary>
        /// Holds either Result, meaning stop, or Attempt together with Device, meaning continue.
        /// </summary>
        private sealed class Preparation
        {
            internal Attempt Attempt;
            internal User Device;
            internal EvritraDeviceVipMigrationResult Result;
            internal static Preparation Stop(EvritraDeviceVipMigrationStatus status)
            {
                return new Preparation { Result = EvritraDeviceVipMigrationService.Result(status) };
            }
        }

        /// <summary>
        /// Snapshot of the target user and of the device membership at preparation time, plus the
        /// submission once it is sent.
        /// </summary>
        private sealed class Attempt
        {
            internal readonly User User;
            internal readonly EvritraDeviceVipMigrationTarget Target;
            private readonly string _deviceUserId;
            private readonly string _deviceLoginId;
            private readonly DateTime? _vipStartTime;
            private readonly DateTime? _vipExpiredTime;
            private readonly VipType _vipType;

            internal Task<ApiCommonResult> Submission;
            /// <summary>
            /// Result is read only after the task ran to completion, so it never blocks; faulted,
            /// canceled or running submissions count as unconfirmed.
            /// </summary>
            internal bool HasConfirmedResponse => Submission?.Status == TaskStatus.RanToCompletion && Submission.Result?.IsOk == true;

            internal Attempt(User target, User device)
            {
                User = target;
                Target = new EvritraDeviceVipMigrationTarget(target.Id, target.LoginId, target.Name);
                _deviceUserId = device.Id;
                _deviceLoginId = device.LoginId;
                _vipStartTime = device.VipStartTime;
                _vipExpiredTime = device.VipExpiredTime;
                _vipType = device.VipType;
            }

            internal bool MatchesCurrent(IAccountManager account)
            {
                return account.IsLogin && MatchesTarget(User, account.User);
            }
            /// <summary>
            /// Device identity only; SameMembership also compares VIP period and type, so a renewed
            /// membership on the same device counts as new.
            /// </summary>
            internal bool SameSource(Attempt other)
            {
                return Same(_deviceUserId, other._deviceUserId)
                    && Same(_deviceLoginId, other._deviceLoginId);
            }
            internal bool SameMembership(Attempt other)
            {
                return SameSource(other)
                    && _vipStartTime == other._vipStartTime
                    && _vipExpiredTime == other._vipExpiredTime
                    && _vipType == other._vipType;
            }
        }
    }
}
