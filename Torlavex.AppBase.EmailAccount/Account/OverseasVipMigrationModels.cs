namespace Torlavex.AppBase.Account
{
    /// <summary>The client's outcome of one request to move the device membership to the email account.</summary>
    public enum OverseasDeviceVipMigrationStatus
    {
        /// <summary>
        /// Server accepted the bind and client data was refreshed.
        /// </summary>
        Succeeded,
        /// <summary>
        /// Server accepted the bind, but the email account could not be refreshed yet; it must
        /// not be submitted again.
        /// </summary>
        SucceededRefreshPending,
        /// <summary>
        /// The user declined, or the owner window could not show the dialog.
        /// </summary>
        Cancelled,
        Busy,
        NotEmailAccount,
        InvalidAccount,
        DeviceAccountNotRegistered,
        DeviceVipUnavailable,
        SameAccount,
        AlreadyBound,
        AccountChanged,
        DeviceChanged,
        Pending,
        Failed
    }

    public sealed class OverseasDeviceVipMigrationResult
    {
        public OverseasDeviceVipMigrationStatus Status { get; }

        /// <summary>The server's message code of the bind request, when it answered one.</summary>
        public int? Code { get; }

        /// <summary>
        /// Refresh pending still counts as success, so callers do not submit a second bind.
        /// </summary>
        public bool Success => Status == OverseasDeviceVipMigrationStatus.Succeeded
            || Status == OverseasDeviceVipMigrationStatus.SucceededRefreshPending;

        public OverseasDeviceVipMigrationResult(OverseasDeviceVipMigrationStatus status, int? code)
        {
            Status = status;
            Code = code;
        }
    }

    /// <summary>
    /// The email account the membership would move to, shown to the user for confirmation.
    /// </summary>
    public sealed class OverseasDeviceVipMigrationTarget
    {
        public string UserId { get; }
        public string LoginId { get; }
        public string Name { get; }

        internal OverseasDeviceVipMigrationTarget(string userId, string loginId, string name)
        {
            UserId = userId;
            LoginId = loginId;
            Name = name;
        }
    }
}
