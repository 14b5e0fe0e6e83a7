using Torlavex.Models.App;

namespace Torlavex.AppBase.Account
{
    /// <summary>
    /// 电子邮箱账号的扩展
    /// </summary>
    public static class EmailAccountEx
    {
        /// <summary>
        /// 使用 EmailAccount
        /// 请在 AppManager 的 Create() 方法中调用此扩展方法
        /// </summary>
        /// <param name="accountManager"></param>
        /// <param name="initFunc"></param>
        public static void RegisterEmailAccount(this Torlavex.AppBase.IAccountManager accountManager, Torlavex.AppBase.InitFunction<EmailAccountOptions> initFunc = null)
        {
            // initFunc may be null, in which case the options keep their defaults.
            var opt = new EmailAccountOptions();
            initFunc?.Invoke(opt);
            var act = new EmailAccount(opt);

            // Registered under the string "Email", the same key GetAccount looks up in the
            // migration service.
            accountManager.RegisterAccount(AccountType.Email.ToString(), act);
        }

        /// <summary>
        /// 使用 EmailAccount
        /// 请在 AppManager 的 Create() 方法中调用此扩展方法
        /// </summary>
        /// <param name="accountManager"></param>
        public static void UseEmailAccount(this Torlavex.AppBase.IAccountManager accountManager)
        {
            // Selects an account registered under the same key, so RegisterEmailAccount must run
            // first.
            accountManager.SetCurrentAccount(AccountType.Email.ToString());
        }
    }

    public class EmailAccountOptions
    {
    }
}
