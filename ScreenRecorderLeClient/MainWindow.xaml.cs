/*
 * Runs the recorder's main window. The constructor registers the window with
 * ViewSingletonProvider, subscribes to EasyPayHelper's static login, VIP, purchase and analytics
 * events, and starts a background task that checks login state, downloads A/B and cloud config and
 * reports the launch. The event handlers pass data on to BelviLixAnalysisManager and the SEM
 * helper, or refresh the login and VIP badges on the UI thread through the dispatcher. The media
 * library, settings and more toggles share one rule: the window grows to 620 or 670 while any of
 * their pages is open, and shrinks to 290 only when none is. Closing goes through a one-time
 * feedback form and an exit prompt; the app shuts down only when the recorder is Ready, and
 * otherwise the window hides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using BelviLix_UserFeedBack;
using BelviLixAnalysisUnite;
using BelviLixAnalysisUnite.MsgModels;
using BelviLixAnalysisUnite.Utils;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderLeClient.Classes.ABTest.Price;
using ScreenRecorderLeClient.Classes.ABTest.SemData;
using ScreenRecorderLeClient.Classes.LocatConfig;
using BelviLixAnalysisHelp = ScreenRecorderLeClient.Classes.NetPowHelp.NetPowAnalysisHelp;
using ScreenRecorderLeClient.ViewModels;
using ScreenRecorderLeClient.Views;
using ScreenRecorderLeClient.Views.Tools;
using ScreenRecorderPlus.Core;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Localization;
using ScreenRecorderPlus.Core.Utils;
using ScreenRecorderPlus.Core.ViewModels;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderLeClient;

/// <summary>
///     MainWindow.xaml 的交互逻辑
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    ///     初始化录制窗體
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        // Registered first, so code reached through the event handlers and the load started below
        // can find this window through ViewSingletonProvider.
        ViewSingletonProvider.GetInstance.Main = this;

        // These handlers hang on static EasyPayHelper events and are never removed in this class.
        // They are attached before AsynchronousLoad starts, so events raised during the login
        // check reach them.
        EasyPayHelper.LoginStatusChanged += LoginStatusChanged;
        EasyPayHelper.VipStatusChanged += VipStatusChanged;
        EasyPayHelper.SendNewDataBuriedPoint += SendNewDataBuriedPoint;
        EasyPayHelper.ReportPurchase += ReportPurchase;

        EasyPayHelper.SendBDSemDelegate += ReportSemBD;
        EasyPayHelper.SendCustomDataDelegate += SendCustomData;
        Loaded += MainWindow_Loaded;
        //初始加载大厅等数据
        AsynchronousLoad();
    }

    /// <summary>
    /// The compatible-mode flag is only ever turned on here, never off, and it is saved at once so
    /// later runs keep it. The customer-help button is collapsed in the UWP environment.
    /// </summary>
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (!CanUseDxgi())
        {
            SettingConfigSingletonProvider.GetInstance.IsCompatibleMode = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        if (EnvironmentHelper.IsUWPEnvironment) btnCustomerHelper.Visibility = Visibility.Collapsed;
    }

    private bool CanUseDxgi()
    {
        return DxgiHelper.IsSupportDxgi();
    }

    /// <summary>
    ///     初始化登录与新用户缓存
    /// </summary>
    public void AsynchronousLoad()
    {
        // new Task followed by Start runs DoLoginSilently on the thread pool, so the constructor
        // returns without waiting for the login check or any network work.
        var t = new Task(async () => { DoLoginSilently(); });

        t.Start();
    }

    /// <summary>
    /// Everything sits in one try, so the first step that throws skips every step after it, the
    /// launch report included, and nothing reaches the caller.
    /// </summary>
    public void DoLoginSilently()
    {
        try
        {
            // 检查登陆状态
            EasyPayHelper.CheckLoginState();
            //启动上报
            var installTime = ViewModels.Toast.ToastTool.GetInstallDateTime();
            var updateTime = ViewModels.Toast.ToastTool.GetUpdateDateTime();
            var abTest = new ABTest();
            // Both handlers are attached before ABRouleConfig is called, so any callback it raises
            // reaches them. VIPPriceDelegateAction starts the price download.
            abTest.SureDelegate += ActiveShowAction;
            abTest.PriceDelegate += VIPPriceDelegateAction;
            abTest.ABRouleConfig();
            // The SEM channels read their reporting config from the file the A/B download wrote.
            SemDataGet();

            // Version of the executing assembly as text, in four parts such as 1.2.3.0.
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Enum.Parse maps the payment platform onto the analytics enum by member name, so a
            // platform named SERVICES_V1 needs a DataServicesPlatform member with that exact name.
            // If no member matches, it throws ArgumentException, which the catch below swallows.
            BelviLixAnalysisManager.ReportAppLaunch(PaymentConfig.PACKAGE_NAME, version,
                (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform),
                    PaymentConfig.ServicesPlatform.ToString()),
                installTime, updateTime, PaymentConfig.TorlaVexFolderName,
                EasyPayHelper.IsVip, true);
            // Copies the saved IsFirstActive flag as it stands right now. GetCloudConfig's task
            // may still be running and may set that flag only after this line.
            EasyPayHelper.IsFirstEnterVIP = SettingConfigSingletonProvider.GetInstance.IsFirstActive;
            EasyPayHelper.PriceType = LocationConfig.GetDifferentExePriceBuess();
            // Each A/B header key and value is added to the analytics user info. An empty
            // dictionary adds nothing.
            var abHeaders = ABTest.HeaderDic();
            if (abHeaders.Keys.Count > 0)
                foreach (var k in abHeaders.Keys)
                {
                    var v = abHeaders[k];
                    BelviLixAnalysisManager.AddUserInfoKeyValue(k, v);
                }

            // One of two tracking ids is chosen by IsTorlavexService.
            BelviLixAnalysisManager.RegisterThrowExceptionToGA(
                PaymentConfig.IsTorlavexService ? "GA_TRACKING_ID_1" : "GA_TRACKING_ID_2", "全能录屏大师");
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-启动",
                ViewSingletonProvider.GetInstance.GroupName);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Same sequence as DoLoginSilently, but it awaits the login check and lets exceptions reach
    /// the caller instead of swallowing them.
    /// </summary>
    public async Task DoLogin()
    {
        // 检查登陆状态
        await EasyPayHelper.CheckLoginState();
        //启动上报
        var installTime = ViewModels.Toast.ToastTool.GetInstallDateTime();
        var updateTime = ViewModels.Toast.ToastTool.GetUpdateDateTime();
        var abTest = new ABTest();
        abTest.SureDelegate += ActiveShowAction;
        abTest.PriceDelegate += VIPPriceDelegateAction;
        abTest.ABRouleConfig();
        // Runs in the same order as in DoLoginSilently, so the SEM download starts after the A/B
        // rule config.
        SemDataGet();

        var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        BelviLixAnalysisManager.ReportAppLaunch(PaymentConfig.PACKAGE_NAME, version,
            (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform),
                PaymentConfig.ServicesPlatform.ToString()),
            installTime, updateTime, PaymentConfig.TorlaVexFolderName,
            EasyPayHelper.IsVip, true);
        EasyPayHelper.IsFirstEnterVIP = SettingConfigSingletonProvider.GetInstance.IsFirstActive;
        EasyPayHelper.PriceType = LocationConfig.GetDifferentExePriceBuess();
        var abHeaders = ABTest.HeaderDic();
        if (abHeaders.Keys.Count > 0)
            foreach (var k in abHeaders.Keys)
            {
                var v = abHeaders[k];
                BelviLixAnalysisManager.AddUserInfoKeyValue(k, v);
            }

        BelviLixAnalysisManager.RegisterThrowExceptionToGA(
            PaymentConfig.IsTorlavexService ? "GA_TRACKING_ID_1" : "GA_TRACKING_ID_2", "全能录屏大师");
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-启动",
            ViewSingletonProvider.GetInstance.GroupName);
    }

    /// <summary>
    /// 上报购买
    /// </summary>
    /// <param name="category"></param>
    /// <param name="amount"></param>
    /// <param name="unit"></param>
    /// <param name="channel"></param>
    /// <param name="orderNo"></param>
    /// <param name="suc"></param>
    /// <param name="isOnceBuy"></param>
    private void ReportPurchase(int category, int amount, string unit, string channel, string orderNo, bool suc,
        bool isOnceBuy)
    {
        // The int is cast straight to PurchaseCategory. A value with no named member still casts
        // and is passed on unchanged.
        var pc = (PurchaseEventParamModel.PurchaseCategory)category;
        // A missing order number becomes a new GUID in N format, 32 hex digits without hyphens, so
        // every report carries an order id.
        if (orderNo == null) orderNo = Guid.NewGuid().ToString("N");
        // The default source is written back to the shared singleton, so later purchases that
        // still have no source set also report directpurchase.
        if (ViewSingletonProvider.GetInstance.SourcePayment == null)
            ViewSingletonProvider.GetInstance.SourcePayment = "directpurchase";
        BelviLixAnalysisManager.ReportPurchase(pc, amount, unit, channel, orderNo, suc,
            ViewSingletonProvider.GetInstance.SourcePayment);
        // Sent after every purchase report, whether suc is true or false. Recipients registered
        // for the CloseSaveVideoLimit token get the string 1.
        Messenger.Default.Send("1", "CloseSaveVideoLimit");
    }

    /// <summary>
    /// Sends EasyPayHelper's point names to analytics, tagged with the current GroupName.
    /// </summary>
    private void SendNewDataBuriedPoint(string pointName)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint(pointName, ViewSingletonProvider.GetInstance.GroupName);
    }

    private void ReportSemBD(BDConvertType convertType)
    {
        try
        {
            // Only the Baidu (SERVICES_V1) and 360 (SERVICES_V2) platforms report conversions;
            // every other platform sends nothing.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V1 ||
                PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V2)
            {
                // The SEM conversion always goes out with false as its second argument. A convert
                // type with no case in the switch below is still sent here but reports no custom
                // event.
                BelviLixAnalysisHelp.SendSEMAnalyData(convertType, false);
                var keyValueLists = new List<KeyValuePair<string, object>>();
                switch (convertType)
                {
                    case BDConvertType.Active:
                        keyValueLists.Add(new KeyValuePair<string, object>("Active", "1"));
                        BelviLixAnalysisManager.ReportCustomEvent("Active", keyValueLists);
                        break;
                    case BDConvertType.VipVisit:
                        keyValueLists.Add(new KeyValuePair<string, object>("VIPVisit", "1"));
                        BelviLixAnalysisManager.ReportCustomEvent("VIPVisit", keyValueLists);
                        break;
                    // The Login case reports the key Login under the event name UserLogin; in the
                    // other cases the key and the event name match.
                    case BDConvertType.Login:
                        keyValueLists.Add(new KeyValuePair<string, object>("Login", "1"));
                        BelviLixAnalysisManager.ReportCustomEvent("UserLogin", keyValueLists);
                        break;
                    case BDConvertType.Feedback:
                        keyValueLists.Add(new KeyValuePair<string, object>("Feedback", "1"));
                        BelviLixAnalysisManager.ReportCustomEvent("Feedback", keyValueLists);
                        break;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Wraps state as the only pair of a custom event. Failures are swallowed, so the EasyPayHelper
    /// caller never sees them.
    /// </summary>
    private void SendCustomData(string eventName, string state)
    {
        try
        {
            var keyValueLists = new List<KeyValuePair<string, object>>();
            keyValueLists.Add(new KeyValuePair<string, object>("state", state));
            BelviLixAnalysisManager.ReportCustomEvent(eventName, keyValueLists);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The badges are refreshed before analytics hears of the change. SetDisplay does its own
    /// dispatching, so this handler can run on any thread.
    /// </summary>
    private void VipStatusChanged()
    {
        SetDisplay();

        BelviLixAnalysisManager.NotifyVipChanged(EasyPayHelper.IsVip);
    }

    /// <summary>
    /// SetLoginDisplay marshals onto the UI thread itself, so this can be raised off that thread.
    /// </summary>
    private void LoginStatusChanged()
    {
        SetLoginDisplay();
    }

    /// <summary>
    ///     移動鼠標
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DragMove(object sender, MouseButtonEventArgs e)
    {
        // Window.DragMove throws InvalidOperationException unless the left mouse button is
        // pressed. The catch drops that case instead of letting it escape the event handler.
        try
        {
            DragMove();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    ///     最小化到托盤
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // The mask covers the window for the whole close flow, feedback form included. It is
        // collapsed again once the exit prompt closes.
        gdMask.Visibility = Visibility.Visible;

        // The feedback form is offered at most once, since IsFeedBack is saved as true even when
        // the form returns null. The Elnorio platform never shows it.
        if (PaymentConfig.ServicesPlatform != PayServicesPlatform.Elnorio &&
            !SettingConfigSingletonProvider.GetInstance.IsFeedBack)
        {
            // The form level depends on the user. VIP users get 2. A non-VIP user whose
            // TimeRemaining is below minus two days gets 1, so -3 days gives 1. Everyone else gets
            // 0, so -1 day gives 0.
            FeedBackResult feedBackResult = null;
            if (EasyPayHelper.IsVip)
                feedBackResult = FeedBackService.Instance.ShowFeedBackWindows(2);
            else if (PaymentConfig.TimeRemaining < TimeSpan.FromDays(-2))
                feedBackResult = FeedBackService.Instance.ShowFeedBackWindows(1);
            else
                feedBackResult = FeedBackService.Instance.ShowFeedBackWindows(0);

            // Only a non-null result is reported, with its kind, evaluation and contact number.
            if (feedBackResult != null)
                BelviLixAnalysisManager.ReportCustomEvent("FeedBack", new List<KeyValuePair<string, object>>
                {
                    new("CustomKind", feedBackResult.CustomKind),
                    new("Evalution", feedBackResult.Evaluation),
                    new("ContactNo", feedBackResult.ContactNo)
                });

            SettingConfigSingletonProvider.GetInstance.IsFeedBack = true;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        // ShowDialog blocks until the prompt closes. Only DialogResult true exits; false or null
        // just hides the window.
        var exitWindow = new AskWhenExit { Owner = this };
        exitWindow.ShowDialog();
        gdMask.Visibility = Visibility.Collapsed;
        if (exitWindow.DialogResult == true)
            ExitApp();
        else
            Hide();
    }

    private void ExitApp()
    {
        // Exit is refused while a recorder exists and is not Ready. The window is shown again,
        // even if it was hidden, and a message asks the user to stop recording first. With no view
        // model or no recorder, the app exits.
        var mainViewModel = DataContext as MainWindowViewModel;
        if (mainViewModel != null &&
            mainViewModel.GetRecorder != null &&
            mainViewModel.GetRecorder.Status != RecordStatus.Ready)
        {
            Show();
            if (Visibility != Visibility.Visible) Visibility = Visibility.Visible;
            MesgBox.ShowDialog(LanguageHelper.GetValue("CloseAfterStopRecoding"), this);
            return;
        }

        // The floating window, if any, is closed and the tray icon is disposed before Shutdown, so
        // the icon is removed along with the app.
        ViewSingletonProvider.GetInstance.Floating?.Close();
        nIcon.Dispose();
        Application.Current.Shutdown();
    }

    /// <summary>
    ///     最小化按鈕
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnMin_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }


    /// <summary>
    ///     选择录制模式
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SelectRecordMode(object sender, MouseButtonEventArgs e)
    {
        // Each of the three selectors sends a point and then opens its popup.
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择录制模式",
            ViewSingletonProvider.GetInstance.GroupName);
        popupRecordMode.IsOpen = true;
    }

    /// <summary>
    ///     选择录制声音模式
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SelectRecordAudioMode(object sender, MouseButtonEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择音频",
            ViewSingletonProvider.GetInstance.GroupName);
        popupRecordAudioMode.IsOpen = true;
    }

    /// <summary>
    ///     选择录制格式
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SelectRecordFormat(object sender, MouseButtonEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择格式",
            ViewSingletonProvider.GetInstance.GroupName);
        popupRecordFormat.IsOpen = true;
    }

    /// <summary>
    ///     打开媒体库
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbtnMediaLib_Checked(object sender, RoutedEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-媒体库",
            ViewSingletonProvider.GetInstance.GroupName);
        // Checking one page unchecks the other two. Their Unchecked handlers collapse their own
        // pages but keep the height, because this toggle already reads as checked. The height is
        // then set to 620 on the Torlavex service and 670 otherwise.
        mediaLibPage.Visibility = Visibility.Visible;
        tbtnSetting.IsChecked = false;
        tbtnMore.IsChecked = false;
        Height = PaymentConfig.IsTorlavexService ? 620 : 670;
        // The video list is reloaded every time the media library opens.
        App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
    }

    private void tbtnMediaLib_Unchecked(object sender, RoutedEventArgs e)
    {
        mediaLibPage.Visibility = Visibility.Collapsed;
        // Shrinks to 290 only when no other page toggle is checked. For example, while
        // tbtnMore_Checked unchecks this toggle, tbtnMore is already checked, so the height is
        // left for that handler to set.
        if (tbtnSetting.IsChecked == true || tbtnMore.IsChecked == true) return;
        Height = 290;
    }


    /// <summary>
    ///     打开设置页
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tbtnSetting_Checked(object sender, RoutedEventArgs e)
    {
        // Two points are sent: one for the click on the home toggle and one for the settings page
        // view.
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-设置",
            ViewSingletonProvider.GetInstance.GroupName);
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面",
            ViewSingletonProvider.GetInstance.GroupName);
        settingPage.Visibility = Visibility.Visible;
        tbtnMediaLib.IsChecked = false;
        tbtnMore.IsChecked = false;
        // The language choice is hidden on the Torlavex service.
        if (PaymentConfig.IsTorlavexService) settingPage.comboBoxLanguage.Visibility = Visibility.Collapsed;

        Height = PaymentConfig.IsTorlavexService ? 620 : 670;
    }

    private void tbtnSetting_Unchecked(object sender, RoutedEventArgs e)
    {
        settingPage.Visibility = Visibility.Collapsed;
        // Same height rule as tbtnMediaLib_Unchecked.
        if (tbtnMediaLib.IsChecked == true || tbtnMore.IsChecked == true) return;
        Height = 290;
    }

    private void tbtnMore_Checked(object sender, RoutedEventArgs e)
    {
        BelviLixAnalysisManager.ReportPageLoad("sdf");
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-更多",
            ViewSingletonProvider.GetInstance.GroupName);
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-更多页面",
            ViewSingletonProvider.GetInstance.GroupName);
        companyInfo.Visibility = Visibility.Visible;
        tbtnMediaLib.IsChecked = false;
        tbtnSetting.IsChecked = false;
        Height = PaymentConfig.IsTorlavexService ? 620 : 670;
    }

    private void tbtnMore_Unchecked(object sender, RoutedEventArgs e)
    {
        companyInfo.Visibility = Visibility.Collapsed;
        // Same height rule as tbtnMediaLib_Unchecked.
        if (tbtnMediaLib.IsChecked == true || tbtnSetting.IsChecked == true) return;
        Height = 290;
    }


    /// <summary>
    ///     失去焦距
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // A click on the window background takes keyboard focus away from whichever control holds
        // it.
        Keyboard.ClearFocus();
    }

    private void nIcon_MouseDoubleClick(object sender, RoutedEventArgs e)
    {
        // Show makes the window visible. The Win32 calls then restore the application main
        // window's handle to normal size and bring it to the foreground.
        Show();
        var handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
        User32.ShowWindowAsync(handle, User32.SwNormal);
        User32.SetForegroundWindow(handle);
    }

    private void ExitClick(object sender, RoutedEventArgs e)
    {
        // Goes to ExitApp directly, without the feedback form or exit prompt of BtnClose_Click.
        // The recorder-status check still applies.
        ExitApp();
    }

    private void Login(object sender, MouseButtonEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-个人中心",
            ViewSingletonProvider.GetInstance.GroupName);
        EasyPayHelper.ShowPersonalCenterWindow(false, this);
    }

    private void OpenVip(object sender, MouseButtonEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-vip",
            ViewSingletonProvider.GetInstance.GroupName);
        EasyPayHelper.ShowVipWindow();
    }

    public void SetLoginDisplay()
    {
        // A null NPUser counts as logged out. Invoke runs the update on the UI thread and blocks
        // the caller until it is done.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (PaymentConfig.NPUser == null)
            {
                tbLoginState.Text = "未登录";
                imgUser.Source = new BitmapImage(new Uri("Resources/Images/ic_personal.png", UriKind.Relative));
                return;
            }

            tbLoginState.Text = "已登录";
            imgUser.Source = new BitmapImage(new Uri("Resources/Images/loginuser.png", UriKind.Relative));
        });
    }

    public void SetDisplay()
    {
        // Exactly one of the three VIP badges is visible after each call: bdOpened for VIP users,
        // bdVipAn for non-VIP users on the Torlavex service, bdVip otherwise.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (!EasyPayHelper.IsVip)
            {
                if (PaymentConfig.IsTorlavexService)
                {
                    bdVipAn.Visibility = Visibility.Visible;
                    bdVip.Visibility = Visibility.Collapsed;
                    bdOpened.Visibility = Visibility.Collapsed;
                    return;
                }

                bdVipAn.Visibility = Visibility.Collapsed;
                bdVip.Visibility = Visibility.Visible;
                bdOpened.Visibility = Visibility.Collapsed;
                return;
            }

            bdVipAn.Visibility = Visibility.Collapsed;
            bdVip.Visibility = Visibility.Collapsed;
            bdOpened.Visibility = Visibility.Visible;
        });
    }


    /// <summary>
    ///     意见反馈
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnfeedback_Click(object sender, RoutedEventArgs e)
    {
        // In the UWP environment feedback opens a modal window in the app; elsewhere LinkService
        // opens an external web page.
        if (EnvironmentHelper.IsUWPEnvironment)
        {
            var feedbackWindow = new FeedbackWindow();
            feedbackWindow.ShowDialog();
        }
        else
        {
            new LinkService().Link("https://wj.qq.com/s2/10279950/8bc6/");
        }

        // Both branches report a Feedback conversion, which ReportSemBD sends only on SERVICES_V1
        // or SERVICES_V2.
        ReportSemBD(BDConvertType.Feedback);
    }

    private void btnCut_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The editor gets two arguments: the literal ScreenRecorderLeClient and the FFMPEG
            // folder path. The path is quoted so a base directory with spaces stays one argument.
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoEditor", "VideoEditor.exe"),
                "ScreenRecorderLeClient \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG") + "\"");
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            // finally runs even after the return in the catch, so the point is sent whether or not
            // the editor started.
            GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-视频剪辑",
                ViewSingletonProvider.GetInstance.GroupName);
        }
    }


    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The tunnelling Preview events reach these handlers before the sliders handle the press,
        // so the point is sent even if the bubbling event is marked handled.
        sdSpeaker.PreviewMouseLeftButtonDown += SdSpeaker_PreviewMouseLeftButtonDown;
        sdMic.PreviewMouseLeftButtonDown += SdMic_PreviewMouseLeftButtonDown;
    }

    private void SdSpeaker_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-系统音量",
            ViewSingletonProvider.GetInstance.GroupName);
    }

    private void SdMic_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        GoogleAnalysis.Shared.AnalysisServices.SendNewDataBuriedPoint("录屏-首页-麦克风音量",
            ViewSingletonProvider.GetInstance.GroupName);
    }

    private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Opens Explorer only for a non-empty path that exists as a directory. The quotes keep a
        // path with spaces as one argument.
        if (!string.IsNullOrEmpty(tbSavePath.Text) && Directory.Exists(tbSavePath.Text))
            Process.Start("explorer", "\"" + tbSavePath.Text + "\"");
    }

    private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
    {
        // Hover styling: underline and blue. MouseLeave puts back no decoration and white text.
        tbSavePath.TextDecorations = TextDecorations.Underline;
        tbSavePath.Foreground = Brushes.DeepSkyBlue;
    }

    private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
    {
        tbSavePath.TextDecorations = null;
        tbSavePath.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
    }

    private void btnCustomerHelper_Click(object sender, RoutedEventArgs e)
    {
        // Owned by this window and modal, so the main window stays blocked until the helper window
        // closes.
        var window = new CustomerHelperWindow { Owner = this };
        window.ShowDialog();
    }

    public void ActiveShowAction(ABActiveModel activeModel)
    {
    }

    /// <summary>
    /// priceRole is not used; every role starts the same price download.
    /// </summary>
    public void VIPPriceDelegateAction(string priceRole)
    {
        try
        {
            // GetCloudPriceConfig catches failures inside its own task, so this try covers only
            // creating and starting that task.
            GetCloudPriceConfig();
        }
        catch (Exception)
        {
        }
    }

    public void SemDataGet()
    {
        // Only starting the polling task is inside this try; the loop itself runs later on its own
        // task.
        try
        {
            // Cloud config is fetched only on the SERVICES_V1 and SERVICES_V2 platforms.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V1 ||
                PaymentConfig.ServicesPlatform == PayServicesPlatform.SERVICES_V2) GetCloudConfig();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Polls on a pool task. While config_dic is null, attempts run with counts at 1, 2 and 3, each
    /// doing a config download and an Active send, then waiting 1000 ms. The loop ends at counts 4
    /// or at the first pass where config_dic is set. That makes at most three attempts.
    /// </summary>
    public void GetCloudConfig()
    {
        // counts is captured by the lambda and changed only inside it.
        var counts = 0;
        var t = new Task(async () =>
        {
            while (true)
            {
                counts++;
                if (counts < 4 && SemHelp.config_dic == null)
                {
                    SemHelp.CompletDownConfigFile();
                    // Each attempt sends an Active conversion until one has gone out (click data
                    // with a landing page); that is kept, so later attempts and starts send none.
                    var settings = SettingConfigSingletonProvider.GetInstance;
                    var model = BelviLixAnalysisHelp.SendSEMAnalyData(BDConvertType.Active, settings.IsFirstActive);
                    if (!settings.IsFirstActive && !string.IsNullOrEmpty(model?.orginUrl))
                    {
                        settings.IsFirstActive = true;
                        settings.SaveConfig();
                    }
                }
                else
                {
                    break;
                }

                // The one-second wait comes after every attempt, so even the pass that then breaks
                // is reached only after a delay.
                await Task.Delay(1000);
            }
        });
        t.Start();
    }

    public void GetCloudPriceConfig()
    {
        // Runs ABPriceConfig on a pool task. Its exceptions are caught inside the task, so none
        // reach VIPPriceDelegateAction or the A/B code that raised the callback.
        var t = new Task(async () =>
        {
            try
            {
                var priceConfig = new ABPrice();
                priceConfig.ABPriceConfig();
            }
            catch (Exception)
            {
            }
        });
        t.Start();
    }
}
