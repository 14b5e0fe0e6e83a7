using System;
using System.IO;
using Torlavex.AppBase.Ratings;
using Torlavex.Common;
using Torlavex.Server.Models;

namespace Torlavex.AppBase
{
    /// <summary>
    /// The app's entry to the library. An app derives from it, registers and chooses its accounts
    /// in Create(), and calls Start() once when it starts.
    /// </summary>
    public abstract class AppManager
    {
        public static AppManager Current { get; private set; }

        /// <summary>The product name the server puts in its mails.</summary>
        public string AppName { get; set; }

        /// <summary>Where the login cache and the log are kept.</summary>
        public string DataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ScreenRecorder");

        public ServerAppConfig ServerAppConfig { get; set; } = new ServerAppConfig();

        public AppInfo AppInfo { get; } = new AppInfo();

        public AppAnalysis Analysis { get; } = new AppAnalysis();

        public AccountManager AccountManager { get; private set; }

        public IRating Rating { get; private set; }

        public void Start()
        {
            Current = this;
            TorlavexDev.Logger.LogFile = Path.Combine(DataFolder, "Logs", "Torlavex.log");
            AccountManager = new AccountManager(DataFolder);
            Create();
        }

        /// <summary>Registers the app's accounts (RegisterEvritraAccount, UseEvritraAccount...) and its rating.</summary>
        protected abstract void Create();

        public void RegisterRating(IRating rating) => Rating = rating;
    }

    public class AppInfo
    {
        public PlatformID Platform { get; set; } = Environment.OSVersion.Platform;
    }

    /// <summary>Hands the library's analytics events to whatever the app attaches to EventSent.</summary>
    public class AppAnalysis
    {
        /// <summary>Category and action of each event.</summary>
        public event Action<string, string> EventSent;

        public void SendLoginStepEvent(string step) => EventSent?.Invoke("LoginStep", step);

        public void SendVipMigrationEvent(string action, string brand) => EventSent?.Invoke("VipMigration_" + brand, action);
    }
}
