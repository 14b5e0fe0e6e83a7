// Stand-in for the GoogleAnalysis.Shared analytics SDK: events go to the local log.
using BelviLixAnalysisUnite.Utils;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

namespace GoogleAnalysis.Shared;

public static class AnalysisServices
{
    public static void Init(string trackingId, string appName, string version, DataServicesPlatform platform)
    {
        EventLog.Write("GA", "Init", $"{trackingId} {appName} {version} {platform}");
    }

    public static void Start() => EventLog.Write("GA", "Start");

    public static void SendExceptionTrack(string text) => EventLog.Write("GA", "Exception", text);

    public static void SendNewDataBuriedPoint(string eventName, string groupName) => EventLog.Write("GA", eventName, groupName);
}
