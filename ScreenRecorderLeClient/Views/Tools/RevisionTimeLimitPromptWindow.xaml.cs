/*
 * Shows a recording time-limit prompt for non-members. On load it picks the limit from the user's
 * group, writes it into the text and reports a page view. The buy button reports a click and opens
 * the VIP purchase window. The close handler ends the dialog with a false result.
 */
using System.Windows;
using System.Windows.Input;
using GoogleAnalysis.Shared;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderPlus.EasyPay;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// RevisionTimeLimitPromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RevisionTimeLimitPromptWindow : Window
    {
        /// <summary>
        /// 限制录制时间
        /// </summary>
        private int timeLimit { get; set; }

        /// <summary>
        /// Set in the constructor and adds game-recording events to both reports.
        /// </summary>
        private bool _gameMode { get; set; }

        public RevisionTimeLimitPromptWindow(bool gameMode)
        {
            _gameMode = gameMode;
            InitializeComponent();

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {


            // timeLimit was set in Window_Loaded, so the click event names the same minutes that
            // were shown.
            AnalysisServices.SendNewDataBuriedPoint($"录屏-非会员{timeLimit}分钟弹窗页面-立即抢购",
                    ViewSingletonProvider.GetInstance.GroupName);
            if (_gameMode)
            {
                AnalysisServices.SendNewDataBuriedPoint($"游戏录屏后vip弹窗-开通", ViewSingletonProvider.GetInstance.GroupName);

            }

            //打开购买页
            EasyPayHelper.ShowVipWindow();
            AnalysisServices.SendNewDataBuriedPoint("游戏录屏后vip页面", ViewSingletonProvider.GetInstance.GroupName);

        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Group "b" or an empty name gives 5 minutes and "a" gives 2. Any other value, null
            // included, leaves timeLimit at its default of 0.
            switch (ViewSingletonProvider.GetInstance.GroupName)
            {
                case "b":
                case "":
                    timeLimit = 5;
                    break;
                case "a":
                    timeLimit = 2;
                    break;
            }


            // The TextBlock's own text is the format template. For group "a", 2 goes into its {0}
            // placeholder.
            tbTimeLimited.Text = string.Format(tbTimeLimited.Text, timeLimit.ToString());

            AnalysisServices.SendNewDataBuriedPoint($"录屏-非会员{timeLimit}分钟弹窗页面",
                                    ViewSingletonProvider.GetInstance.GroupName);
            if (_gameMode)
            {
                AnalysisServices.SendNewDataBuriedPoint($"游戏录屏后vip弹窗", ViewSingletonProvider.GetInstance.GroupName);

            }
        }
    }
}
