// Stand-in for the NetPowAnalysisUnite analytics SDK: events go to the local log.
using System;
using System.Collections.Generic;
using BelviLixAnalysisUnite.Utils;

namespace NetPowAnalysisUnite;

public static class NetPowAnalysisManager
{
    public static void ReportFormalException(Exception e) => EventLog.Write("NetPow", "Exception", e?.ToString());

    public static void ReportCustomEvent(string eventName, List<KeyValuePair<string, object>> values) =>
        EventLog.Write("NetPow", eventName, EventLog.Join(values));
}
