/*
 * Implements the email account type. Login shows a modal email login window on the UI thread and
 * returns its user, or null when it is closed. Refreshing checks the stored token with the server
 * and rebuilds the user from the reply. Logout does nothing.
 */
using Torlavex.AppBase.EmailAccount;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase.Account.Helpers;

namespace Torlavex.AppBase.Account
{
    /// <summary>
    /// 电子邮箱账号的处理
    /// </summary>
    internal class EmailAccount : Impls.AccountBase
    {
        public EmailAccountOptions Options { get; private set; }

        public EmailAccount(EmailAccountOptions options)
        {
            this.Options = options;
        }

        public override async Task<User> UpdateUserAsync(User user)
        {
            var userInfoRet = await ServerApiHelper.G_TokenLoginAsync(new G_TokenLoginParams()
            {
                AccessToken = user.Token,
            }, AppManager.Current.ServerAppConfig);


            // A reply without Data counts as a failed login. The raw response text is passed to
            // LoginException.
            if (userInfoRet.Data == null)
            {
                //这个算登录失败
                throw new Torlavex.AppBase.LoginException(userInfoRet.SourceContent);
            }

            // The rebuilt user takes its data from the server. Login id, avatar, account type,
            // type image, name, tag and offline time are copied from the passed-in user, so they
            // keep their local values. UpdateTime marks this refresh.
            var userNew = userInfoRet.Data.ApiUserInfo2AccountUser_G();
            userNew.LoginId = user.LoginId;
            userNew.Avatar = user.Avatar;
            userNew.AccountType = user.AccountType;
            userNew.AccountTypeImage = user.AccountTypeImage;
            userNew.Name = user.Name;
            userNew.Tag = user.Tag;
            userNew.UpdateTime = DateTime.Now;
            userNew.OfflineTime = user.OfflineTime;

            return userNew;
        }

        public override async Task<User> LoginAsync(System.Windows.Window parentWindow = null)
        {
            await Task.CompletedTask;

            AppManager.Current.Analysis.SendLoginStepEvent("EmailAccount_Login");

            return UI.UIEx.RunOnUI(() =>
            {
                var win = new EmailLoginWindow
                {
                    Owner = parentWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Only a result of true returns the window's user. False or null counts as closing
                // the window: the close event is logged and null is returned.
                var r = win.ShowDialog();

                if (r == true)
                {
                    return win.User;
                }

                AppManager.Current.Analysis.SendLoginStepEvent("EmailAccount_CloseLoginWindow");

                return null;
            });
        }

        public override Task LogoutAsync()
        {
            return Task.CompletedTask;
        }
    }
}
