// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
using System.Collections.Generic;

namespace ScreenRecorderPlus.EasyPay.Classes;

/// <summary>The signed-in user as the billing service describes it.</summary>
public class NPUserInfo
{
    /// <summary>One entry per paid function: "functionCode" and the uses left in "useNumber".</summary>
    public Dictionary<string, string>[] functions { get; set; }

    /// <summary>End of the VIP period; empty for a user who never paid.</summary>
    public string timeExpire { get; set; }
}
