using System;
using System.Collections.Generic;

namespace Universal.Installer.UI.Analysis
{
    /// <summary>
    /// The event record sent to the data warehouse: the event and its parameters, with the
    /// installer's product, version and this machine.
    /// </summary>
    public static class AnalysisData
    {
        public static Dictionary<string, object> GetAnalysisData(string eventName, Dictionary<string, object> parameters)
        {
            // PostClient's JSON writer quotes strings and writes other values as they print,
            // so only strings, numbers and dictionaries go in.
            return new Dictionary<string, object>
            {
                { "event", eventName },
                { "appName", InstallConfig.GoogleAnalysisName },
                { "appVersion", InstallConfig.AppVersion },
                { "machineName", Environment.MachineName },
                { "osVersion", Environment.OSVersion.VersionString },
                { "time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "parameters", parameters },
            };
        }
    }
}
