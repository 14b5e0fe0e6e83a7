/*
 * Collects user feedback and a contact e-mail address in a dialog owned by the main window. The
 * text boxes turn the submit button on when both fields hold text. Submitting runs stricter checks
 * and shows any problem inline. It then sends the feedback with the application name and assembly
 * version, and reports the result in a dialog. Also defines FontSizeItem, a bindable font-size
 * value.
 */
namespace ScreenRecorderLeClient.Views.Tools
{
    using System.Windows;
    using ScreenRecorderLeClient;
    using ScreenRecorderLeClient.Classes;
    using ScreenRecorderLeClient.ViewModels.Tools;
    using System.Windows.Controls;
    using ScreenRecorderLeClient.Views;
    using ScreenRecorderPlus.EasyPay.Classes;

    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// The submit button starts disabled and the inline tip hidden; the TextChanged handlers
        /// update both later.
        /// </summary>
        public FeedbackWindow()
        {
            this.InitializeComponent();
            this.Owner = ViewSingletonProvider.GetInstance.Main;

            commitBtn.IsEnabled = false;
            tipsTextBlock.Visibility = System.Windows.Visibility.Hidden;
            string contactStr = "";
            if (!string.IsNullOrEmpty(contactStr))
            {
                this.contactBox.Text = contactStr;
            }
            this.Loaded += this.FeedbackWindow_Loaded;
            this.Closed += this.FeedbackWindow_Closed;

        }

        private void FeedbackWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void FeedbackWindow_Closed(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Checks, in order, that the feedback is not blank, the contact is not blank, and the
        /// contact is a valid mail address. Each failure shows a red inline message and stops.
        /// Whitespace-only input gets past UpdateCommitBtnState, so it is caught here.
        /// </summary>
        private void CommitBtn_Click(object sender, RoutedEventArgs e)
        {
            string feedback = this.feedbackBox.Text;
            string contact = this.contactBox.Text;

            if (string.IsNullOrEmpty(feedback) || string.IsNullOrWhiteSpace(feedback))
            {
                ShowMessage(LanguageHelper.GetValue("FeedBackMsgNotNull"), 0);
                return;
            }

            if (string.IsNullOrEmpty(contact) || string.IsNullOrWhiteSpace(contact))
            {
                ShowMessage(LanguageHelper.GetValue("ContactMsgNotNull"), 0);
                return;
            }
            if (!Utils.IsMailFormat(contact))
            {
                ShowMessage(LanguageHelper.GetValue("EmailFormatErr"), 0);
                return;
            }

            try
            {
                string appName = "ScreenRecorderLeClient";
                string edition = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string resultStr = Utils.SendFeedBack2Server(feedback,contact, appName, edition);
                // Only the exact reply "200" counts as success and closes the window. Any other
                // reply, or an exception, shows the error dialog and leaves the window open for
                // another try.
                if (!string.IsNullOrEmpty(resultStr) && resultStr.Equals("200"))
                {
                    MesgBox.ShowDialog(LanguageHelper.GetValue("FeedBackOK"), this);
                    this.Close();
                }
                else
                {
                    MesgBox.ShowDialog(LanguageHelper.GetValue("FeedBackErr"), this);
                }
            }
            catch (System.Exception)
            {
                MesgBox.ShowDialog(LanguageHelper.GetValue("FeedBackErr"), this);
            }
        }

        private string GetEdition()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void OfficialWebsiteLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://product.vendor.example/home/index.html");
        }

        /// <summary>
        /// Called on every keystroke in either box. It hides any earlier tip and enables the button
        /// only when both fields are non-empty. Whitespace alone counts as content here.
        /// </summary>
        private void UpdateCommitBtnState()
        {
            tipsTextBlock.Visibility = System.Windows.Visibility.Hidden;
            string feedback = this.feedbackBox.Text;
            string contact = this.contactBox.Text;
            if (!string.IsNullOrEmpty(feedback) && !string.IsNullOrEmpty(contact))
            {
                commitBtn.IsEnabled = true;
            }
            else
            {
                commitBtn.IsEnabled = false;
            }
        }

        private void ContactBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateCommitBtnState();
        }

        private void FeedbackBox_TextChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateCommitBtnState();
        }

        /// <summary>
        /// A messageType of 0 colours the tip red; any other value colours it green.
        /// </summary>
        private void ShowMessage(string message, int messageType)
        {
            tipsTextBlock.Visibility = System.Windows.Visibility.Visible;
            tipsTextBlock.Text = message;
            if (messageType == 0)
            {
                tipsTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                tipsTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            }
        }
    }

    /// <summary>
    /// A font-size value that raises PropertyChanged on every assignment, even when the value has
    /// not changed.
    /// </summary>
    public class FontSizeItem : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 字号
        /// </summary>
        private int fontSize;
        public int FontSize
        {
            get
            {
                return this.fontSize;
            }

            set
            {
                this.fontSize = value;
                this.RaisePropertyChanged(() => this.FontSize);
            }
        }
    }
}
