using System;
using Torlavex.Models.App;
using Torlavex.Server.Models;

namespace Torlavex.AppBase.Account.Helpers
{
    public static class UserHelper
    {
        /// <summary>The server's user data; the caller fills in the login id and account type.</summary>
        public static User ApiUserInfo2AccountUser(ApiUserInfo info)
        {
            return new User()
            {
                Id = info.Id,
                Token = info.Token,
                Name = info.NickName,
                Avatar = info.Avatar,
                IsVip = info.IsVip,
                IsTrialVip = info.IsTrialVip,
                VipStartTime = info.VipStartTime,
                VipExpiredTime = info.VipExpiredTime,
                VipType = (VipType)info.VipType,
                UpdateTime = DateTime.Now,
            };
        }

        public static User ApiUserInfo2AccountUser_G(this G_UserInfo info) => ApiUserInfo2AccountUser(info);

        /// <summary>The platform the server files the account type's users under ("EM" for email, as registration sends).</summary>
        public static string GetLoginPlatformString(this AccountType accountType) =>
            accountType == AccountType.Email ? "EM" : accountType.ToString();
    }
}
