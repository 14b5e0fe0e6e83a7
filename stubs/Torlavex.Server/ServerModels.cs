// Stand-in: the request and answer shapes of the account server, as the account library calls it.
using System;
using System.Collections.Generic;

namespace Torlavex.Server.Models
{
    public class ServerAppConfig
    {
        public string EvritraVipSyncUrl { get; set; }
    }

    public class ApiCommonResult
    {
        public bool IsOk { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string SourceContent { get; set; }
    }

    public class ApiResult<T> : ApiCommonResult
    {
        public T Data { get; set; }
    }

    public class EvritraVipSyncQueryResult : ApiResult<EvritraVipSyncQueryData> { }

    public class G_QueryOrderResult : ApiResult<G_OrderInfo> { }

    public class G_BindEmailResult : ApiCommonResult
    {
        public int? MsgCode { get; set; }
    }

    public class ApiUserInfo
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public string NickName { get; set; }
        public string Avatar { get; set; }
        public bool IsVip { get; set; }
        public bool IsTrialVip { get; set; }
        public DateTime? VipStartTime { get; set; }
        public DateTime? VipExpiredTime { get; set; }
        public int VipType { get; set; }
    }

    /// <summary>The overseas server answers the same user fields.</summary>
    public class G_UserInfo : ApiUserInfo { }

    public class EvritraVipSyncQueryData
    {
        public List<string> EvritraIds { get; set; }
        public bool IsSync { get; set; }
    }

    public class G_OrderInfo
    {
        public string OutTradeNo { get; set; }
        public string UserId { get; set; }
        /// <summary>"Y" once paid, "N" before.</summary>
        public string PayState { get; set; }
    }

    public class LoginByIdParams
    {
        public string LoginPlatform { get; set; }
        public string OpenId { get; set; }
        public bool EnabledLimit { get; set; }
    }

    public class EvritraVipSyncQueryParams
    {
        public string AccessToken { get; set; }
    }

    public class EvritraVipSyncParams
    {
        public string AccessToken { get; set; }
        public string EvritraId { get; set; }
    }

    public class G_TokenLoginParams
    {
        public string AccessToken { get; set; }
    }

    public class G_EmailLoginParams
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class G_EmailResetPasswordParams
    {
        public string Email { get; set; }
        public string Code { get; set; }
        public string NewPassword { get; set; }
    }

    public class G_AliEmailCodeSendParams
    {
        public string Email { get; set; }
        public string ProductName { get; set; }
    }

    public class G_EmailCodeRegisterParams
    {
        public string Email { get; set; }
        public string Code { get; set; }
        public string Password { get; set; }
        public string LoginPlatform { get; set; }
        public string PlatformType { get; set; }
    }

    public class G_QueryOrderParams
    {
        public string OutTradeNo { get; set; }
    }

    public class G_BindEmailParams
    {
        public string DeviceUserId { get; set; }
        public string BindUserId { get; set; }
    }
}
