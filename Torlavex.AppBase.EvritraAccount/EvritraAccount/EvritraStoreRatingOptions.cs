namespace Torlavex.AppBase.EvritraAccount;

/// <summary>
/// 联想商店评分窗口参数
/// </summary>
public class EvritraStoreRatingOptions
{
    /// <summary>
    /// 联想商店URL
    /// </summary>
    public string? Url { get; set; }
}
