// Stand-in for the billing and sign-in library (ScreenRecorderPlus.EasyPay).
namespace ScreenRecorderPlus.EasyPay.Classes;

/// <summary>
/// Conversions the app reports. (int) of each member is sent to Baidu oCPC as "newType", so the
/// values are Baidu's conversion-type codes.
/// </summary>
public enum BDConvertType
{
    Active = 4,      // 激活
    VipVisit = 20,   // no exact type: 关键页面浏览 (key page view)
    Login = 49,      // 登录
    Feedback = 5,    // no exact type: 表单按钮点击 (form button click)
    注册量 = 25,      // 注册
    角色创建 = 27,    // no exact type: 客户自定义 (custom conversion)
    下单量 = 14,      // 订单提交成功
    加入购物车 = 46,  // 加入购物车
}
