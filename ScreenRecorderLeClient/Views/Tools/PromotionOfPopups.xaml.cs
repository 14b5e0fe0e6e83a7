/*
 * Shows a promotion popup whose text and image path are set in code and bound through a
 * DataContext that is the window itself. Closing by mouse and the open button both just close the
 * window.
 */
using ScreenRecorderPlus.EasyPay.Configs;
using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderLeClient.Views.Tools
{
    /// <summary>
    /// PromotionOfPopups.xaml 的交互逻辑
    /// </summary>
    public partial class PromotionOfPopups : Window
    {
        private string promotions;
        private string promotionsImage;

        public string Promotions
        {
            get
            {
                return promotions;
            }

            set
            {
                promotions = value;
            }
        }

        public string PromotionsImage { get; set; }

        public PromotionOfPopups()
        {
            this.InitializeComponent();
            // The properties raise no change notice, so they are filled before the bindings read
            // them.
            SetPromotionData();
            // Assigning the window as its own DataContext lets the XAML bindings resolve
            // Promotions and PromotionsImage on this instance.
            this.DataContext = this;
        }

        /// <summary>
        /// Fills both bound properties with fixed values. The image string is a pack URI into this
        /// assembly's Resources/Images folder.
        /// </summary>
        public void SetPromotionData()
        {
            Promotions = "VIP立减200元";
            PromotionsImage = "/ScreenRecorderLeClient;component/Resources/Images/ic_vip_red_packet.png";

            var servicesPlatform = PaymentConfig.ServicesPlatform;
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void OpenVip(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
