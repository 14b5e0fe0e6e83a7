/*
 * Sets up the WPF application. The constructor hooks three global exception events, and the
 * startup handler keeps a single instance running, loads the channel-dependent payment and
 * settings configuration, chooses the UI language, registers hotkeys and starts analytics. Each
 * exception handler sends the exception text to AnalysisServices and the exception to
 * NetPowAnalysisManager. The UI-thread and non-UI-thread handlers report the original exception
 * again if the first reporting throws. UI-thread and unobserved task exceptions are absorbed so
 * the app keeps running, while an exception on any other thread ends in a shutdown run on the UI
 * thread.
 */
using GalaSoft.MvvmLight.Threading;
using GoogleAnalysis.Shared;
using NetPowAnalysisUnite;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.ViewModels;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers.HotKeys;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ScreenRecorderLeClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Looks up the "Locator" resource each time it is read; the `as` cast yields null if that
        /// resource is not a ViewModelLocator.
        /// </summary>
        public static ViewModelLocator Locator => App.Current.Resources["Locator"] as ViewModelLocator;

        public App()
        {
            // Runs in the constructor, which is on the UI thread, so DispatcherHelper stores the
            // UI dispatcher before any view model needs it.
            DispatcherHelper.Initialize();
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled stops WPF from ending the application after a
                // UI-thread exception.
                e.Handled = true;
                AnalysisServices.SendExceptionTrack(e.Exception.ToString());
                NetPowAnalysisManager.ReportFormalException(e.Exception);
            }
            catch (Exception ex)
            {
                AnalysisServices.SendExceptionTrack(ex.ToString());
                NetPowAnalysisManager.ReportFormalException(e.Exception);//原始异常报告，以防privateerror报错导致漏报异常
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                #region 异常报告Google

                StringBuilder log = new StringBuilder();
                // A terminating exception gets an extra prefix in front of the common prefix, so
                // the sent text shows whether the process was ending.
                if (e.IsTerminating)
                {
                    log.Append("非UI线程发生致命错误");
                }
                log.Append("非UI线程异常：");
                if (e.ExceptionObject is Exception)
                {
                    log.Append(((Exception)e.ExceptionObject).ToString());
                }
                else
                {
                    log.Append(e.ExceptionObject);
                }
                AnalysisServices.SendExceptionTrack(log.ToString());
                #endregion

                Exception ex;
                if (e.ExceptionObject is Exception exx)
                {
                    ex = exx;
                }
                else
                {
                    // Non-Exception throw objects are wrapped so ReportFormalException always gets
                    // an Exception; a null object gives a null message.
                    ex = new Exception(e.ExceptionObject?.ToString());
                }
                NetPowAnalysisManager.ReportFormalException(ex);
            }
            catch (Exception ex)
            {
                AnalysisServices.SendExceptionTrack(ex.ToString());

                Exception exception;
                if (e.ExceptionObject is Exception exx)
                {
                    exception = exx;
                }
                else
                {
                    exception = new Exception(e.ExceptionObject?.ToString());
                }
                NetPowAnalysisManager.ReportFormalException(exception);//原始异常报告，以防privateerror漏报异常
            }
            finally
            {
                // Runs whether or not reporting succeeded, so the app always shuts down after a
                // non-UI-thread exception. Shutdown must run on the UI thread.
                App.Current.Dispatcher.Invoke(() => App.Current.Shutdown());
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // Marking the exception observed keeps the runtime's unobserved-task policy from
                // treating it as unhandled.
                e.SetObserved();
                AnalysisServices.SendExceptionTrack(e.Exception.ToString());
                NetPowAnalysisManager.ReportFormalException(e.Exception);
            }
            catch (Exception)
            {

            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Starts receiving on the pipe before the duplicate-instance check.
            ViewSingletonProvider.GetInstance.Pipe.Receive();
            Process thisproc = Process.GetCurrentProcess();                                             //检查自身是否已经启动
            // Matches processes by name without extension and excludes this process's own Id, so
            // any remaining match means another copy is already running.
            if (Process.GetProcessesByName("ScreenRecorderLeClient").Where(o => o.Id != thisproc.Id).Count() > 0)//文件名不带扩展名
            {
                ViewSingletonProvider.GetInstance.Pipe.Send("hadclient");
                App.Current.Shutdown();
                return;
            }
            string PackageChannel = ConfigurationManager.AppSettings["PackageChannel"].ToString();
            // PackageChannel must exactly match a member name of PayServicesPlatform, and again of
            // DataServicesPlatform below, or Enum.Parse throws.
            PaymentConfig.ServicesPlatform = (PayServicesPlatform)Enum.Parse(typeof(PayServicesPlatform), PackageChannel);
            SettingConfigSingletonProvider.GetInstance.IsLenoveModel = PackageChannel.Equals("EvritraIntermodal");
            SettingConfigSingletonProvider.GetInstance.ReadConfig();
            // ReadConfig has to run first so the saved Language is loaded; the Torlavex service
            // ignores it and forces "zh".
            LanguageService.Instance.Language = PaymentConfig.IsTorlavexService ? "zh" : SettingConfigSingletonProvider.GetInstance.Language;//torlavex联名只支持中文
            HotKeyHelper.InitHotkey();

            DataServicesPlatform servicesPlatform = (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), PackageChannel);
            #region google analysis
            // Init receives the executing assembly's version, and Start is called only after Init.
            AnalysisServices.Init("YOUR_ANALYTICS_TRACKING_ID", "录屏软件", Assembly.GetExecutingAssembly().GetName().Version.ToString(), servicesPlatform);
            AnalysisServices.Start();
            #endregion 
            // The rate is only generated when empty or whitespace and is saved at once, so it
            // keeps the same value on later runs.
            if (string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.TimeLimitedRate))
            {
                // Next(1, 101) excludes its upper bound, so the value is in 1..100, such as 37
                // stored as "37".
                SettingConfigSingletonProvider.GetInstance.TimeLimitedRate = new Random().Next(1, 101).ToString();
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
            }
            ViewSingletonProvider.GetInstance.GroupName = "a";
        }

        #region 系统启动项
        public void SetAutoLauch()
        {
        }
        #endregion
    }
}
