/*
 * Static settings that the installer window reads directly: folder and exe names, the data folder
 * removed on uninstall, the progress text format, the agreement link and the SEM tracking switch.
 */
using System;

namespace Universal.Installer.UI
{
    public static class InstallConfig
    {
        public static string SoftName = "ScreenRecorder"; //默认为"ScreenRecorder"，若交互式录屏软件可改为ScreenRecord
        public static string Installing = "正在安装中：{0}%，请稍候···";
        /// <summary>
        /// 软件安装路径中的exe名称，英文
        /// </summary>
        public static string ExeName = "ScreenRecorderLeClient.exe";
        /// <summary>
        /// 软件数据路径。如需卸载时要删除的残留文件，也填这里
        /// </summary>
        public static string ConfigPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ScreenRecorder");
        public static string GoogleAnalysisId = "UA-XXXXXXXXX-X";
        public static string AppVersion = "6.3.3.0";
        public static string GoogleAnalysisName = "全能录屏大师";
        public static string UserAgreemen = "https://www.recsoft.example/protocol/calculator/protocol_cn.html"; //全能录屏大师的用户协议，
        /// <summary>
        /// While false, the window neither looks up SEM data on load nor reports a successful
        /// install.
        /// </summary>
        public static bool IsSendSEM = false; 
    }
}
