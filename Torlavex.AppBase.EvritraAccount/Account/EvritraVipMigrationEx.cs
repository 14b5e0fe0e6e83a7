/*
 * Wires the device-to-account VIP migration into the UI. It keeps one migration service per
 * account manager and turns the prompt provider on or off. It also runs an interactive flow in
 * which the service's confirmation callback opens a modal dialog on the owner window. While that
 * flow runs the owner cannot be closed. GetMessage turns the final status into user text and also
 * supplies EvritraEx's exception messages.
 */
using Torlavex.AppBase.EvritraAccount.Helpers;
using Torlavex.Common;
using Torlavex.Models.App;
using Torlavex.UI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.AppBase.Account
{
    public static class EvritraVipMigrationEx
    {
        /// <summary>
        /// ConditionalWeakTable ties each service to its manager without keeping the manager alive.
        /// GetValue creates the service on first request, so later calls for the same manager share
        /// that instance.
        /// </summary>
        private static readonly ConditionalWeakTable<IAccountManager, EvritraDeviceVipMigrationService>
            Services = new ConditionalWeakTable<IAccountManager, EvritraDeviceVipMigrationService>();

        public static void EnableEvritraVipMigrationPrompt(this IAccountManager accountManager)
        {
            accountManager.EnableVipMigrationPrompt(EvritraDeviceVipMigrationProvider.Instance);
        }

        public static void DisableEvritraVipMigrationPrompt(this IAccountManager accountManager)
        {
            accountManager.DisableVipMigrationPrompt(AccountType.EvritraDevice);
        }

        internal static EvritraDeviceVipMigrationService GetService(IAccountManager accountManager)
        {
            if (accountManager == null)
            {
                throw new ArgumentNullException(nameof(accountManager));
            }

            return Services.GetValue(accountManager, account => new EvritraDeviceVipMigrationService(account));
        }

        public static async Task<EvritraDeviceVipMigrationResult> ShowEvritraDeviceVipMigrationAsync(
            this IAccountManager accountManager,
            Window owner)
        {
            // A missing or hidden owner returns Cancelled without touching the service, so no
            // dialog ever appears without a visible parent.
            if (owner == null || !owner.IsVisible)
            {
                return new EvritraDeviceVipMigrationResult(EvritraDeviceVipMigrationStatus.Cancelled);
            }

            // Throws InvalidOperationException when called off the owner's UI thread, before the
            // Closing handler is attached.
            owner.Dispatcher.VerifyAccess();
            // Cancels every close attempt while the migration runs; the finally block removes it
            // even when the service throws.
            CancelEventHandler preventClose = (s, e) => e.Cancel = true;
            owner.Closing += preventClose;
            EvritraDeviceVipMigrationResult result = null;

            try
            {
                result = await GetService(accountManager).RunAsync(target =>
                {
                    // The window may have been hidden after RunAsync started, so visibility is
                    // checked again. In that case it returns false, the same answer as pressing
                    // the cancel button.
                    if (!owner.IsVisible)
                    {
                        return Task.FromResult(false);
                    }

                    var dialogResult = UIDialog.Show(
                        owner,
                        "确认会员迁移",
                        $"将当前联想设备的会员同步至以下联想账号：\n{target.Name ?? string.Empty}\n联想 ID：{target.EvritraId}",
                        UIDialogButton.OkCancel,
                        UIDialogImages.Question,
                        new UIDialogSettings { OkText = "确认迁移", CancelText = "暂不迁移" });
                    // Only the confirm click is sent to analytics; a cancel is not reported.
                    if (dialogResult == UIDialogResult.Ok) TrackAction("点击确认迁移");
                    return Task.FromResult(dialogResult == UIDialogResult.Ok);
                });

                // Cancelled results and hidden owners get no follow-up dialog. Success statuses
                // get a success dialog and all others a warning, both with the GetMessage text.
                if (owner.IsVisible && result.Status != EvritraDeviceVipMigrationStatus.Cancelled)
                {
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
                try { TorlavexDev.Logger.Error(ex, nameof(ShowEvritraDeviceVipMigrationAsync)); } catch { }
                // If the exception comes after the service returned, that real result is kept;
                // otherwise the caller gets QueryFailed. Logging errors are swallowed so this
                // catch cannot throw.
                return result ?? new EvritraDeviceVipMigrationResult(EvritraDeviceVipMigrationStatus.QueryFailed);
            }
            finally
            {
                owner.Closing -= preventClose;
            }
        }

        internal static void TrackAction(string action)
        {
            // Analytics errors are swallowed so tracking cannot interrupt the migration.
            try { AppManager.Current.Analysis.SendVipMigrationEvent(action, "联想"); } catch { }
        }

        /// <summary>
        /// Maps each status to a fixed user message. TargetAlreadyVip and Failed have no case of
        /// their own and fall to the generic retry message in default.
        /// </summary>
        internal static string GetMessage(EvritraDeviceVipMigrationStatus status)
        {
            switch (status)
            {
                case EvritraDeviceVipMigrationStatus.Succeeded:
                    return "同步成功，会员已绑定至您确认的联想账号。";
                case EvritraDeviceVipMigrationStatus.SucceededRefreshPending:
                    return "同步成功。会员信息暂未刷新或当前账号已变化，请登录此前确认的联想账号刷新查看，无需再次同步。";
                case EvritraDeviceVipMigrationStatus.Pending:
                    return "暂时无法确认服务器是否完成同步。再次点击将检查原请求的返回结果，不会重复提交；如仍无法确认，请联系客服核实。";
                case EvritraDeviceVipMigrationStatus.NotEvritraAccount:
                    return "请先登录联想账号，再同步设备会员。";
                case EvritraDeviceVipMigrationStatus.InvalidAccount:
                    return "联想账号信息不完整，请重新登录后再试。";
                case EvritraDeviceVipMigrationStatus.DeviceAccountNotRegistered:
                    return "当前应用未注册联想设备登录，暂时无法同步会员。";
                case EvritraDeviceVipMigrationStatus.DeviceVipUnavailable:
                    return "当前联想设备没有可同步的正式会员，或无法确认设备身份，请刷新后再试。";
                case EvritraDeviceVipMigrationStatus.AlreadyBound:
                    return "该设备已有会员同步记录，请使用此前绑定的联想账号；如有疑问，请联系客服。";
                case EvritraDeviceVipMigrationStatus.SyncConditionNotMet:
                    return "当前联想账号不满足设备会员同步条件，请确认账号或联系客服。";
                case EvritraDeviceVipMigrationStatus.AccountChanged:
                    return "登录账号已发生变化，本次未提交同步，请重新确认账号。";
                case EvritraDeviceVipMigrationStatus.DeviceChanged:
                    return "设备身份已发生变化，本次未提交同步，请重新操作。";
                case EvritraDeviceVipMigrationStatus.Busy:
                    return "另一个联想会员同步流程正在进行，请稍后再试。";
                case EvritraDeviceVipMigrationStatus.QueryFailed:
                    return "暂时无法查询联想设备会员或同步条件，请检查网络后重试。";
                case EvritraDeviceVipMigrationStatus.Cancelled:
                    return "已取消同步。";
                default:
                    return "同步未成功，请稍后重试；如仍失败，请联系客服。";
            }
        }
    }
}
