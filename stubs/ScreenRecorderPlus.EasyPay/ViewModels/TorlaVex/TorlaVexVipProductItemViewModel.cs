// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
using System.Windows.Media;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

namespace ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;

/// <summary>One product of the purchase dialog.</summary>
public class TorlaVexVipProductItemViewModel
{
    public TorlaVexProductInfo ThisProduct { get; set; }
    public string Price { get; set; }
    public string Price_average { get; set; }
    public bool IsByOnce { get; set; }
    public ImageSource WechatQRSource { get; set; }
    public ImageSource AliQRSource { get; set; }

    /// <summary>Fills the price per unit bought (per use or per month).</summary>
    public void LoadUnTarget()
    {
        int count = ThisProduct.buyCount > 0 ? ThisProduct.buyCount : 1;
        Price_average = "￥" + (ThisProduct.price / count).ToString("0.##");
    }
}
