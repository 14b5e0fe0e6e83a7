/*
 * Defines the migration's data types: the status enum, an immutable result wrapping one status,
 * and an immutable description of the account the device VIP would move to.
 */
namespace Torlavex.AppBase.Account
{
    /// <summary>设备 VIP 同步到联想账号的客户端结果。只表示“本次同步请求”的结果，
    /// 并不表示联想账号原本已经是 VIP。</summary>
    public enum EvritraDeviceVipMigrationStatus
    {
        Succeeded,
        /// <summary>服务器已返回成功，但客户端暂时未能刷新到最新会员信息。
        /// 这不代表同步失败，也不应引导用户重复提交。</summary>
        SucceededRefreshPending,
        Cancelled,
        Busy,
        NotEvritraAccount,
        InvalidAccount,
        DeviceAccountNotRegistered,
        DeviceVipUnavailable,
        TargetAlreadyVip,
        AlreadyBound,
        AccountChanged,
        DeviceChanged,
        QueryFailed,
        Pending,
        Failed,
        SyncConditionNotMet
    }

    public sealed class EvritraDeviceVipMigrationResult
    {
        public EvritraDeviceVipMigrationStatus Status { get; }

        /// <summary>
        /// True for exactly the two success statuses; for example, Pending gives false even though
        /// the server may have finished the sync.
        /// </summary>
        public bool Success => Status == EvritraDeviceVipMigrationStatus.Succeeded
            || Status == EvritraDeviceVipMigrationStatus.SucceededRefreshPending;

        public EvritraDeviceVipMigrationResult(EvritraDeviceVipMigrationStatus status)
        {
            Status = status;
        }
    }

    public sealed class EvritraDeviceVipMigrationTarget
    {
        public string UserId { get; }
        public string EvritraId { get; }
        public string Name { get; }

        /// <summary>
        /// Internal, so only this assembly builds targets. The confirmation dialog shows Name, or
        /// an empty string when it is null, together with EvritraId.
        /// </summary>
        internal EvritraDeviceVipMigrationTarget(string userId, string evritraId, string name)
        {
            UserId = userId;
            EvritraId = evritraId;
            Name = name;
        }
    }
}
