using System;
using Torlavex.Server.Models;

namespace Torlavex.Models.App
{
    /// <summary>Each name is also the key its account is registered under.</summary>
    public enum AccountType
    {
        Evritra,
        EvritraDevice,
        Email,
        Device,
    }

    public enum VipType
    {
        None,
        Month,
        Year,
        Lifetime,
    }

    public enum PayType
    {
        WeChat,
        AliPay,
    }

    public enum PayState
    {
        N,
        Y,
    }

    /// <summary>Logout is the default: nobody is signed in.</summary>
    public enum LoginState
    {
        Logout,
        Logging,
        Login,
    }

    public static class PayStateEx
    {
        public static PayState GetPayState(this G_OrderInfo order) =>
            Enum.TryParse(order.PayState, out PayState state) ? state : PayState.N;
    }
}
