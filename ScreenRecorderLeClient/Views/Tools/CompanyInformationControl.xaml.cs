/*
 * Shows product details bound to a new ProductService, and opens a link built from the clicked
 * button's Tag followed by its Content. After the version text has been clicked seven times, it
 * reveals a hidden channel label showing the payment platform and sends a "ClickChannel" event.
 */
using ScreenRecorderLeClient.Classes;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// CompanyInformationControl.xaml 的交互逻辑
    /// </summary>
    public partial class CompanyInformationControl : UserControl
    {
        /// <summary>
        /// Counts clicks on the version text for the life of the control and is never reset, so
        /// every click from the seventh on repeats the reveal and the event.
        /// </summary>
        int ClickCount;
        public CompanyInformationControl()
        {
            InitializeComponent();
            DataContext = new ProductService();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button button = sender as Button;
            LinkService linkService = new LinkService();
            // The target is Tag and Content joined with nothing between them, so a Tag prefix plus
            // Content text forms the whole link.
            linkService.Link($"{button.Tag}{button.Content}");
        }

        private void versionTb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ClickCount++;
                // Clicks one to six only count up; the seventh click is the first to pass this
                // test.
                if (ClickCount >= 7)
                {
                    channelTb.Visibility = System.Windows.Visibility.Visible;
                    channelTb.Text = "渠道:" + ScreenRecorderPlus.EasyPay.Configs.PaymentConfig.ServicesPlatform.ToString();

                                                            // The label is made visible before the text is set
                                                            // and the event is sent, so if a later step throws,
                                                            // the empty catch swallows it and the label stays
                                                            // shown.
                                                            ScreenRecorderLeClient.Classes.NetPowHelp.NetPowAnalysisHelp.SendCusctomTorlaVex("ClickChannel", "点击");

                }
               
            }
            catch(Exception)
            {

            }
            

        }
    }
}
