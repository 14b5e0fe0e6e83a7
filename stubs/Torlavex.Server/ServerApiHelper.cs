// Stand-in for the account server. It answers every call from in-memory state that the whole
// process shares (static), so the accounts, the migration services and a test see the same users.
// Nobody is VIP and no order is paid unless a test's own call says so (SetVip, SetOrderPaid).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Torlavex.Server.Models;

namespace Torlavex.Server
{
    public static class ServerApiHelper
    {
        /// <summary>The login platform the account library sends for its Evritra accounts.</summary>
        private const string EvritraPlatform = "Evritra";

        /// <summary>Where the stand-in "mails" its verification codes, so a person trying it can read them.</summary>
        public static readonly string MailFile = Path.Combine(Path.GetTempPath(), "Torlavex.Server.mail.txt");

        private static readonly object s_lock = new object();
        private static readonly List<UserRecord> s_users = new List<UserRecord>();
        private static readonly Dictionary<string, string> s_codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, G_OrderInfo> s_orders = new Dictionary<string, G_OrderInfo>();
        private static readonly Random s_random = new Random();

        private sealed class UserRecord : ApiUserInfo
        {
            public string Platform;
            public string OpenId;
            public string Password;
            /// <summary>The Evritra ids this device's memberships were synced to.</summary>
            public readonly List<string> SyncedTo = new List<string>();
        }

        /// <summary>Signs a user in by platform and id, creating the user on first sign-in.</summary>
        public static Task<ApiResult<ApiUserInfo>> LoginByIdAsync(LoginByIdParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                if (string.IsNullOrWhiteSpace(p.OpenId))
                    return Answer(Fail<ApiResult<ApiUserInfo>>(400, "open id is empty"));
                return Answer(Ok(new ApiResult<ApiUserInfo> { Data = Copy<ApiUserInfo>(FindOrAdd(p.LoginPlatform, p.OpenId)) }));
            }
        }

        public static Task<EvritraVipSyncQueryResult> EvritraVipSyncQueryAsync(EvritraVipSyncQueryParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                var device = ByToken(p.AccessToken);
                if (device is null) return Answer(Fail<EvritraVipSyncQueryResult>(401, "invalid token"));
                return Answer(Ok(new EvritraVipSyncQueryResult
                {
                    Data = new EvritraVipSyncQueryData { EvritraIds = new List<string>(device.SyncedTo), IsSync = device.SyncedTo.Count > 0 }
                }));
            }
        }

        /// <summary>
        /// Moves the device's membership to the named Evritra user. The device keeps the record of
        /// what it had but is no longer VIP, so a second sync of the same membership is refused.
        /// </summary>
        public static Task<ApiCommonResult> EvritraVipSyncAsync(EvritraVipSyncParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                var device = ByToken(p.AccessToken);
                if (device is null) return Answer(Fail<ApiCommonResult>(401, "invalid token"));
                if (string.IsNullOrWhiteSpace(p.EvritraId)) return Answer(Fail<ApiCommonResult>(400, "evritra id is empty"));
                if (!device.IsVip || device.IsTrialVip) return Answer(Fail<ApiCommonResult>(400, "no membership to sync"));
                MoveVip(device, FindOrAdd(EvritraPlatform, p.EvritraId));
                device.SyncedTo.Add(p.EvritraId);
                return Answer(Ok(new ApiCommonResult()));
            }
        }

        public static Task<ApiResult<G_UserInfo>> G_TokenLoginAsync(G_TokenLoginParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                var user = ByToken(p.AccessToken);
                return Answer(user is null
                    ? Fail<ApiResult<G_UserInfo>>(401, "invalid token")
                    : Ok(new ApiResult<G_UserInfo> { Data = Copy<G_UserInfo>(user) }));
            }
        }

        public static Task<ApiResult<G_UserInfo>> G_EmailLoginAsync(G_EmailLoginParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                var user = ByEmail(p.Email);
                return Answer(user is null || user.Password != p.Password
                    ? Fail<ApiResult<G_UserInfo>>(401, "wrong email or password")
                    : Ok(new ApiResult<G_UserInfo> { Data = Copy<G_UserInfo>(user) }));
            }
        }

        public static Task<ApiCommonResult> G_EmailResetPasswordAsync(G_EmailResetPasswordParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                var user = ByEmail(p.Email);
                if (user is null) return Answer(Fail<ApiCommonResult>(404, "email not registered"));
                if (!TakeCode(p.Email, p.Code)) return Answer(Fail<ApiCommonResult>(400, "invalid code"));
                user.Password = p.NewPassword;
                return Answer(Ok(new ApiCommonResult()));
            }
        }

        public static Task<ApiCommonResult> G_AliEmailCodeSendAsync(G_AliEmailCodeSendParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                if (string.IsNullOrWhiteSpace(p.Email)) return Answer(Fail<ApiCommonResult>(400, "email is empty"));
                var code = s_random.Next(100000, 1000000).ToString();
                s_codes[p.Email] = code;
                File.AppendAllText(MailFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} to {p.Email}: {p.ProductName} verification code {code}{Environment.NewLine}");
                return Answer(Ok(new ApiCommonResult()));
            }
        }

        public static Task<ApiCommonResult> G_EmailCodeRegisterAsync(G_EmailCodeRegisterParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                if (ByEmail(p.Email) != null) return Answer(Fail<ApiCommonResult>(400, "email has been used"));
                if (!TakeCode(p.Email, p.Code)) return Answer(Fail<ApiCommonResult>(400, "invalid code"));
                FindOrAdd(p.LoginPlatform, p.Email).Password = p.Password;
                return Answer(Ok(new ApiCommonResult()));
            }
        }

        public static Task<G_QueryOrderResult> G_QueryOrderAsync(G_QueryOrderParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                if (p.OutTradeNo is null || !s_orders.TryGetValue(p.OutTradeNo, out var order))
                    return Answer(Fail<G_QueryOrderResult>(404, "order not found"));
                return Answer(Ok(new G_QueryOrderResult
                {
                    Data = new G_OrderInfo { OutTradeNo = order.OutTradeNo, UserId = order.UserId, PayState = order.PayState }
                }));
            }
        }

        /// <summary>
        /// Moves the device user's membership to the email user. The client sends the two users'
        /// tokens in these fields.
        /// </summary>
        public static Task<G_BindEmailResult> G_BindEmailAsync(G_BindEmailParams p, ServerAppConfig config)
        {
            lock (s_lock)
            {
                var device = ByToken(p.DeviceUserId);
                var target = ByToken(p.BindUserId);
                if (device is null || target is null) return Answer(Fail<G_BindEmailResult>(401, "invalid token"));
                if (device == target) return Answer(Fail<G_BindEmailResult>(400, "same account"));
                if (!device.IsVip || device.IsTrialVip) return Answer(Fail<G_BindEmailResult>(400, "no membership to bind"));
                MoveVip(device, target);
                return Answer(Ok(new G_BindEmailResult { MsgCode = 0 }));
            }
        }

        /// <summary>For tests: gives the user a new one-year membership.</summary>
        public static void SetVip(string userId, bool trial = false)
        {
            lock (s_lock)
            {
                var user = s_users.Find(u => u.Id == userId) ?? throw new ArgumentException("unknown user " + userId);
                user.IsVip = true;
                user.IsTrialVip = trial;
                user.VipStartTime = DateTime.Now;
                user.VipExpiredTime = user.VipStartTime.Value.AddYears(1);
                user.VipType = 2; // a year
            }
        }

        /// <summary>For tests: records a paid order of the user.</summary>
        public static void SetOrderPaid(string outTradeNo, string userId)
        {
            lock (s_lock) s_orders[outTradeNo] = new G_OrderInfo { OutTradeNo = outTradeNo, UserId = userId, PayState = "Y" };
        }

        /// <summary>For tests: the last code "mailed" to the address and not used yet.</summary>
        public static string GetSentCode(string email)
        {
            lock (s_lock) return s_codes.TryGetValue(email, out var code) ? code : null;
        }

        private static UserRecord FindOrAdd(string platform, string openId)
        {
            var user = s_users.Find(u => u.Platform == platform && u.OpenId == openId);
            if (user is null)
            {
                user = new UserRecord { Id = Guid.NewGuid().ToString("N"), Token = Guid.NewGuid().ToString("N"), Platform = platform, OpenId = openId, NickName = openId };
                s_users.Add(user);
            }
            return user;
        }

        private static UserRecord ByToken(string token) => string.IsNullOrEmpty(token) ? null : s_users.Find(u => u.Token == token);

        private static UserRecord ByEmail(string email) =>
            s_users.Find(u => u.Password != null && string.Equals(u.OpenId, email, StringComparison.OrdinalIgnoreCase));

        private static bool TakeCode(string email, string code)
        {
            if (email is null || !s_codes.TryGetValue(email, out var sent) || sent != code) return false;
            s_codes.Remove(email);
            return true;
        }

        private static void MoveVip(UserRecord from, UserRecord to)
        {
            to.IsVip = true;
            to.IsTrialVip = false;
            to.VipStartTime = from.VipStartTime;
            to.VipExpiredTime = from.VipExpiredTime;
            to.VipType = from.VipType;
            from.IsVip = false;
        }

        private static T Copy<T>(UserRecord u) where T : ApiUserInfo, new() => new T
        {
            Id = u.Id, Token = u.Token, NickName = u.NickName, Avatar = u.Avatar, IsVip = u.IsVip, IsTrialVip = u.IsTrialVip,
            VipStartTime = u.VipStartTime, VipExpiredTime = u.VipExpiredTime, VipType = u.VipType,
        };

        private static T Ok<T>(T result) where T : ApiCommonResult
        {
            result.IsOk = true;
            result.StatusCode = 200;
            return result;
        }

        private static T Fail<T>(int status, string message) where T : ApiCommonResult, new()
        {
            var result = new T { StatusCode = status, Message = message, SourceContent = message };
            if (result is G_BindEmailResult bind) bind.MsgCode = status;
            return result;
        }

        private static Task<T> Answer<T>(T result) => Task.FromResult(result);
    }
}
