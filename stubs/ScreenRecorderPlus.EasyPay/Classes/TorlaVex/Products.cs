// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
using System.Collections.Generic;

namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

// Data shapes of the billing service's product list and order requests.

public class TorlaVexProductInfo
{
    public double price { get; set; }
    public string subject { get; set; }
    public int functionId { get; set; }
    public int buyCount { get; set; }
}

public class TorlaVexProductResponse
{
    public List<TorlaVexProductInfo> data { get; set; }
}

public class CreatePaymentModel
{
    public string userId { get; set; }
    public string token { get; set; }
    public string functionId { get; set; }
    public string packageName { get; set; }
    public string partnerOrder { get; set; }
    public string productName { get; set; }
    public string productDesc { get; set; }
    public int vipLength { get; set; }
    public double price { get; set; }
    public string prices { get; set; }
    public string installDate { get; set; }
    public string ver { get; set; }
    public string purchasingType { get; set; }
}

public class HttpPurchaseMessageModel
{
    public HttpPurchaseData data { get; set; }
}

public class HttpPurchaseData
{
    public string tradeNo { get; set; }
    public string tradeUrl { get; set; }
}
