using System;
using Newtonsoft.Json;

namespace Torlavex.Models.App
{
    /// <summary>
    /// The signed-in user: the server's data plus what only this client knows (login id, account
    /// type, links to the device user). Kept in the login cache, except the session-only fields.
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string LoginId { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public string Avatar { get; set; }
        public AccountType AccountType { get; set; }
        public string AccountTypeName { get; set; }
        /// <summary>Pack URI of the account type's image.</summary>
        public string AccountTypeImage { get; set; }

        /// <summary>Session data of the account that signed the user in.</summary>
        [JsonIgnore]
        public object Tag { get; set; }

        public string DeviceId { get; set; }
        public string DeviceUserId { get; set; }
        public bool IsVip { get; set; }
        public bool IsTrialVip { get; set; }

        /// <summary>Set when the user was restored from the cache without reaching the server.</summary>
        [JsonIgnore]
        public DateTime? OfflineTime { get; set; }

        public DateTime? VipStartTime { get; set; }
        public DateTime? VipExpiredTime { get; set; }
        public VipType VipType { get; set; }
        /// <summary>Set when the membership shown is the device user's, not the user's own.</summary>
        public string VipDeviceId { get; set; }
        public string VipDeviceUserId { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
