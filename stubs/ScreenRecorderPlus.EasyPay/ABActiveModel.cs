// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
using Newtonsoft.Json;

namespace ScreenRecorderPlus.EasyPay;

/// <summary>The promotion switch and period of the A/B configuration.</summary>
public class ABActiveModel
{
    public bool ActiveOpen { get; set; }

    /// <summary>"yyyy-M-d-H-m-s", six dash-separated numbers.</summary>
    public string StartTime { get; set; }
    public string Endtime { get; set; }

    /// <summary>Reads activeOpen, startTime and endtime from the A/B configuration JSON.</summary>
    public static ABActiveModel InitWithData(string json)
    {
        return JsonConvert.DeserializeObject<ABActiveModel>(json) ?? new ABActiveModel();
    }
}
