/*
 * Lets an account manager run the overseas device-membership migration. It can switch on the
 * prompt after a paid order, or run the migration on an owner window: a confirmation dialog, then
 * a success or warning message for the result. Each account manager gets one migration service,
 * held only as long as the manager lives. While a run is in progress the owner window cannot
 * close. An exception yields the result already obtained, or Failed if there is none.
 */
using Torlavex.AppBase.EmailAccount.Helpers;
using Torlavex.Common;
using Torlavex.UI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.AppBase.Account
{
    /// <summary>
    /// Extension entry points for moving the overseas device membership to the signed-in email
    /// account, with the confirmation dialog and user-facing messages.
    /// </summary>
    public static class OverseasVipMigrationEx
    {
        /// <summary>
        /// Keyed by the manager's reference; an entry does not keep its manager alive and goes with
        /// it.
        /// </summary>
        private static readonly ConditionalWeakTable<IAccountManager, OverseasDeviceVipMigrationService>
            Services = new ConditionalWeakTable<IAccountManager, OverseasDeviceVipMigrationService>();

        /// <summary>
        /// After a paid order of the device user, the account manager offers to move the membership
        /// to the email account.
        /// </summary>
        public static void EnableOverseasVipMigrationPrompt(this IAccountManager accountManager)
        {
            accountManager.EnableVipMigrationPrompt(OverseasDeviceVipMigrationProvider.Instance);
        }

        internal static OverseasDeviceVipMigrationService GetService(IAccountManager accountManager)
        {
            if (accountManager == null)
            {
                throw new ArgumentNullException(nameof(accountManager));
            }

            // Creates the service on the first call for a manager and hands back that same
            // instance on later calls, so every caller with that manager shares it.
            return Services.GetValue(accountManager, account => new OverseasDeviceVipMigrationService(account));
        }

        public static async Task<OverseasDeviceVipMigrationResult> ShowOverseasDeviceVipMigrationAsync(
            this IAccountManager accountManager,
            Window owner)
        {
            // A null or hidden owner ends the call as Cancelled before the service runs, so no
            // dialog is ever shown without a visible owner.
            if (owner == null || !owner.IsVisible)
            {
                return new OverseasDeviceVipMigrationResult(OverseasDeviceVipMigrationStatus.Cancelled, null);
            }

            // The dialogs and the Closing handler below must run on the owner's UI thread.
            owner.Dispatcher.VerifyAccess();
            // Keeps the owner window open while the migration runs, so the dialogs always have a
            // live owner.
            CancelEventHandler preventClose = (s, e) => e.Cancel = true;
            owner.Closing += preventClose;
            OverseasDeviceVipMigrationResult result = null;

            try
            {
                // The callback is the confirmation step. It gets the target email account and
                // returns true only when the owner is still visible and the user presses OK.
                result = await GetService(accountManager).RunAsync(target =>
                {
                    if (!owner.IsVisible)
                    {
                        return Task.FromResult(false);
                    }

                    // The dialog shows the target's name (empty when null) and its login id as the
                    // email.
                    var dialogResult = UIDialog.Show(
                        owner,
                        "确认会员迁移",
                        $"将当前设备的会员迁移至以下邮箱账号：\n{target.Name ?? string.Empty}\n邮箱：{target.LoginId}",
                        UIDialogButton.OkCancel,
                        UIDialogImages.Question,
                        new UIDialogSettings { OkText = "确认迁移", CancelText = "暂不迁移" });
                    // The confirm click is tracked only for OK, not for cancel or close.
                    if (dialogResult == UIDialogResult.Ok) TrackAction("点击确认迁移");
                    return Task.FromResult(dialogResult == UIDialogResult.Ok);
                });

                // No result dialog after a cancel or when the owner has been hidden.
                if (owner.IsVisible && result.Status != OverseasDeviceVipMigrationStatus.Cancelled)
                {
                    // Success chooses between the success and warning dialog, and GetMessage
                    // supplies the text for the status.
                    if (result.Success)
                    {
                        UIDialog.Success(owner, "会员迁移", GetMessage(result.Status));
                    }
                    else
                    {
                        UIDialog.Warning(owner, "会员迁移", GetMessage(result.Status));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // A failure while logging is swallowed so it cannot replace the return below.
                try { TorlavexDev.Logger.Error(ex, nameof(ShowOverseasDeviceVipMigrationAsync)); } catch { }
                // A result already obtained is kept even when a later dialog throws.
                return result ?? new OverseasDeviceVipMigrationResult(OverseasDeviceVipMigrationStatus.Failed, null);
            }
            finally
            {
                // Runs on every path, including after an exception, so the owner can close again.
                owner.Closing -= preventClose;
            }
        }

        /// <summary>
        /// Analytics errors are swallowed so that tracking never breaks the migration; the second
        /// argument tags the event as the overseas flow.
        /// </summary>
        internal static void TrackAction(string action)
        {
            try { AppManager.Current.Analysis.SendVipMigrationEvent(action, "海外"); } catch { }
        }

        /// <summary>
        /// Turns each status into the text for the result dialog; the caller never shows it for
        /// Cancelled.
        /// </summary>
        internal static string GetMessage(OverseasDeviceVipMigrationStatus status)
        {
            switch (status)
            {
                case OverseasDeviceVipMigrationStatus.Succeeded:
                    return "迁移成功，会员已绑定至您确认的邮箱账号。";
                case OverseasDeviceVipMigrationStatus.SucceededRefreshPending:
                    return "迁移成功。会员信息暂未刷新或当前账号已变化，请登录此前确认的邮箱账号查看，无需再次迁移。";
                case OverseasDeviceVipMigrationStatus.Pending:
                    return "暂时无法确认服务器是否完成迁移。再次操作将检查原请求的结果，不会重复提交；如仍无法确认，请联系客服。";
                case OverseasDeviceVipMigrationStatus.NotEmailAccount:
                    return "请先登录邮箱账号，再迁移设备会员。";
                case OverseasDeviceVipMigrationStatus.InvalidAccount:
                    return "邮箱账号信息不完整，请重新登录后再试。";
                case OverseasDeviceVipMigrationStatus.DeviceAccountNotRegistered:
                    return "当前应用未注册设备登录，暂时无法迁移会员。";
                case OverseasDeviceVipMigrationStatus.DeviceVipUnavailable:
                    return "当前设备没有可迁移的正式会员，或无法确认设备身份，请刷新后再试。";
                case OverseasDeviceVipMigrationStatus.SameAccount:
                    return "设备账号与邮箱账号是同一账号，无需迁移。";
                case OverseasDeviceVipMigrationStatus.AlreadyBound:
                    return "该设备的会员已迁移至其他邮箱账号，请使用此前绑定的账号；如有疑问，请联系客服。";
                case OverseasDeviceVipMigrationStatus.AccountChanged:
                    return "登录账号已发生变化，本次未提交迁移，请重新确认账号。";
                case OverseasDeviceVipMigrationStatus.DeviceChanged:
                    return "设备身份已发生变化，本次未提交迁移，请重新操作。";
                case OverseasDeviceVipMigrationStatus.Busy:
                    return "另一个会员迁移流程正在进行，请稍后再试。";
                case OverseasDeviceVipMigrationStatus.Cancelled:
                    return "已取消迁移。";
                // Covers Failed and any status without its own message.
                default:
                    // Failed, and any status not listed above, falls through to this generic retry
                    // message.
                    return "迁移未成功，请稍后重试；如仍失败，请联系客服。";
            }
        }
    }
}
