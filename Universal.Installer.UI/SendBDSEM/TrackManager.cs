/*
 * Sends installer tracking events: on a successful install it passes BD_Url to
 * PostClient.SendEventToBaidu when BD_Url is set, then awaits an install-step record through the
 * lazily created singleton. RecordInstallerStep builds the parameter dictionary, wraps it with
 * AnalysisData.GetAnalysisData under one fixed category, and sends it with
 * PostClient.SendEventToWM.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Universal.Installer.UI.SendBDSEM
{
    //负责信息采集和发送评估
    public class TrackManager
    {
        private TrackManager() { }

        private static TrackManager _Instance;

        private bool Initialized = false;

        public static TrackManager Instance
        {
            get
            {
                // The instance is created on first access, and later accesses return that same
                // object.
                if (_Instance == null)
                {
                    _Instance = new TrackManager();
                }
                return _Instance;
            }
        }

        public static object MessageShow { get; private set; }
        public static string BD_Url = "";
        private static string osVersion = "";

        public void InitData()
        {
            if (Initialized)
            {
                return;
            }
        }


        /// <summary>
        /// The caller awaits it before it shuts down, so the step record is sent; every exception,
        /// including one from the awaited step record, is swallowed here so installation is never
        /// interrupted.
        /// </summary>
        public static async Task TrackInstallerInstalledSuccess()
        {
            try
            {
                // An empty or null BD_Url skips only the SendEventToBaidu call; the step record
                // below is still sent.
                if (!string.IsNullOrEmpty(BD_Url))
                {
                    PostClient.SendEventToBaidu(BD_Url, BDConvertType.Install);
                }
                await Instance.RecordInstallerStep("安装成功");
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns the string from SendEventToWM. failReason is added only when non-empty, so a
        /// default call sends just the state entry.
        /// </summary>
        private async Task<string> RecordInstallerStep(string state, string failReason = "")
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "state", state },
            };
            if (!string.IsNullOrEmpty(failReason))
            {
                parameters.Add("failReason", failReason);
            }

            var param = Analysis.AnalysisData.GetAnalysisData("安装过程", parameters);
            return await PostClient.SendEventToWM(param);
        }
    }
}
