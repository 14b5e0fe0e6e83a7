// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
namespace ScreenRecorderPlus.EasyPay.LySDK;

/// <summary>Account id and token of the signed-in user; empty when signed out.</summary>
public class LyUserInfo
{
    public static LyUserInfo Instance { get; } = new LyUserInfo();

    public string EvritraID { get; set; }
    public string Token { get; set; }
}
