/*
 * A WPF dialog for email accounts that swaps one window between three panels: sign-in, password
 * reset and registration. Only one panel is visible at a time, and they share a title and
 * subtitle. Login, reset, registration and code requests each validate their fields in order, then
 * hash the password and call the server helper. Each call disables its button while running and
 * shows any failure in that panel's error text block. A successful login fills the User property,
 * sets a true dialog result and closes the window. The two verification-code buttons each run
 * their own one-minute countdown timer, and both timers are stopped when the window closes.
 */
using Torlavex.AppBase.Account.Helpers;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using ExtensionMethods = Torlavex.UI.UIEx;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

namespace Torlavex.AppBase.EmailAccount
{
    /// <summary>
    /// Interaction logic for EMailLoginWindow.xaml
    /// </summary>
    public partial class EmailLoginWindow : Window
    {
        /// <summary>
        /// Shows the login panel first, so the window opens in sign-in mode whatever the XAML's
        /// initial visibility says.
        /// </summary>
        public EmailLoginWindow()
        {
            InitializeComponent();
            this.GotoLogin();

            // Without this handler, a countdown still running at close time would keep ticking and
            // writing to buttons of a closed window.
            this.Closed += this.EmailLoginWindow_Closed;
        }

        /// <summary>
        /// The logged user account entry
        /// </summary>
        public User? User { get; private set; }

        /// <summary>
        /// Countdown for the reset panel's send-code button; it is non-null only while that
        /// countdown runs, and StopResendCodeTimer uses that to decide whether there is anything to
        /// undo.
        /// </summary>
        private DispatcherTimer? _changeCodeResendTimer;

        /// <summary>
        /// Countdown for the registration panel's send-code button, following the same
        /// non-null-while-running rule as the reset timer.
        /// </summary>
        private DispatcherTimer? _registerCodeResendTimer;

        #region Window events

        /// <summary>
        /// Both stop methods do nothing when their timer is already null, so calling them here is
        /// harmless even if no code was ever requested.
        /// </summary>
        private void EmailLoginWindow_Closed(object? sender, EventArgs e)
        {
            this.StopResendCodeTimer();
            this.StopResendRegisterCodeTimer();
        }

        #endregion

        #region Goto Pages

        /// <summary>
        /// Each Goto method sets all three containers explicitly, so the result does not depend on
        /// which panel was showing before.
        /// </summary>
        private void GotoChangePwd()
        {
            this.loginContainer.Visibility = Visibility.Hidden;
            this.registerContainer.Visibility = Visibility.Hidden;
            this.changePwdContainer.Visibility = Visibility.Visible;

            this.loginTitleTextBlock.Text = ExtensionMethods.GetAppString(
                "L_EMAIL_ACC_CHANGE_PWD_TITLE", "修改密码");
            this.loginSubTitleTextBlock.Text = ExtensionMethods.GetAppString(
                "L_EMAIL_ACC_CHANGE_PWD_SUB_TITLE", "输入邮箱，我们将发送验证码帮助您重置密码");
        }

        private void GotoLogin()
        {
            this.loginContainer.Visibility = Visibility.Visible;
            this.registerContainer.Visibility = Visibility.Hidden;
            this.changePwdContainer.Visibility = Visibility.Hidden;

            this.loginTitleTextBlock.Text = ExtensionMethods.GetAppString(
                "L_EMAIL_ACC_LOGIN_TITLE", "登录");
            this.loginSubTitleTextBlock.Text = ExtensionMethods.GetAppString(
                "L_EMAIL_ACC_LOGIN_SUB_TITLE", "欢迎回来！请登录您的账号以继续");

        }

        private void GotoRegister()
        {
            this.loginContainer.Visibility = Visibility.Hidden;
            this.registerContainer.Visibility = Visibility.Visible;
            this.changePwdContainer.Visibility = Visibility.Hidden;

            this.loginTitleTextBlock.Text = ExtensionMethods.GetAppString(
                "L_EMAIL_ACC_REG_TITLE", "注册");
            this.loginSubTitleTextBlock.Text = ExtensionMethods.GetAppString(
                "L_EMAIL_ACC_REG_SUB_TITLE", "输入邮箱并设置密码以创建新账号");
        }

        #endregion


        #region Common methods

        /// <summary>
        /// Builds the account from the server's user info, then overrides its identity fields so
        /// the typed email is both login id and display name.
        /// </summary>
        private void CloseAndSetUserInfo(string email, G_UserInfo apiUser)
        {
            var user = UserHelper.ApiUserInfo2AccountUser_G(apiUser);

            user.LoginId = email;
            user.Name = email;
            user.AccountType = AccountType.Email;
            user.AccountTypeName = AccountType.Email.ToString();

            // User is assigned before DialogResult and Close, so a caller reading it after the
            // dialog returns true always finds it set.
            this.User = user;

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Disables the reset send-code button and relabels it once per second; the button is only
        /// re-enabled when StopResendCodeTimer runs, which keeps a second countdown from starting
        /// over a running one.
        /// </summary>
        private void StartResendCodeTimer()
        {
            this.changeSendCodeBtn.IsEnabled = false;

            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            // The lambda captures this local, so each countdown has its own counter, which starts
            // again at 60 every time a timer is started.
            var seconds = 60;
            timer.Tick += (s, e) =>
            {
                // Decrementing before the check makes the first tick, about one second in, show
                // 59; the 60th tick brings seconds to 0 and ends the countdown, so the labels run
                // from 59 down to 1.
                seconds--;
                if (seconds <= 0)
                {
                    this.StopResendCodeTimer();
                    return;
                }
                this.changeSendCodeBtn.Content = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_RESEND_CODE_SECONDS", "重新发送({0}s)", seconds.ToString());
            };
            timer.Start();

            // Storing the timer lets StopResendCodeTimer and the Closed handler find it and stop
            // it.
            this._changeCodeResendTimer = timer;
        }

        /// <summary>
        /// Stops the timer, clears the field, restores the send-code label and re-enables the
        /// button; the null check makes repeated calls safe, as happens when the last tick and the
        /// window close both call it.
        /// </summary>
        private void StopResendCodeTimer()
        {
            if (this._changeCodeResendTimer != null)
            {
                this._changeCodeResendTimer.Stop();
                this._changeCodeResendTimer = null;

                this.changeSendCodeBtn.Content = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_SEND_CODE", "发送验证码");

                this.changeSendCodeBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Mirrors StartResendCodeTimer for the registration panel, using its own button and field
        /// so the two countdowns run independently.
        /// </summary>
        private void StartResendRegisterCodeTimer()
        {
            this.registerSendCodeBtn.IsEnabled = false;

            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            var seconds = 60;
            timer.Tick += (s, e) =>
            {
                seconds--;
                if (seconds <= 0)
                {
                    // Ending through the stop method both halts this timer and restores the
                    // button's original label and enabled state.
                    this.StopResendRegisterCodeTimer();
                    return;
                }
                this.registerSendCodeBtn.Content = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_RESEND_CODE_SECONDS", "重新发送({0}s)", seconds.ToString());
            };

            timer.Start();

            this._registerCodeResendTimer = timer;
        }

        /// <summary>
        /// The null check keeps this safe to call from both the last tick and the Closed handler.
        /// </summary>
        private void StopResendRegisterCodeTimer()
        {
            if (this._registerCodeResendTimer != null)
            {
                this._registerCodeResendTimer.Stop();
                this._registerCodeResendTimer = null;

                this.registerSendCodeBtn.Content = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_SEND_CODE", "发送验证码");

                this.registerSendCodeBtn.IsEnabled = true;
            }
        }
        #endregion

        #region  Private methods

        /// <summary>
        /// Turns the password into an MD5 digest of its UTF-8 bytes, written as lowercase hex.
        /// Login, reset and registration all send this string instead of the typed text, so they
        /// must keep hashing the same way.
        /// </summary>
        private string EncodePwd(string pwd)
        {
            string md5 = "";
            using (MD5 mD = MD5.Create())
            {
                // The format "x2" writes each byte as two lowercase hex digits, for example byte
                // 10 as "0a", so the 16-byte digest always becomes 32 characters.
                md5 = string.Join("",
                    mD.ComputeHash(Encoding.UTF8.GetBytes(pwd)).Select(x => x.ToString("x2")));
            }
            return md5;
        }

        /// <summary>
        /// Used by reset and registration but not by login. It returns false with a ready-to-show
        /// message for the first rule broken, checking length before characters.
        /// </summary>
        private bool CheckPwdFormat(string pwd, out string errorMessage)
        {
            errorMessage = string.Empty;
            // Length counts UTF-16 characters: "abc1234" (7) fails here, while "abc12345" (8) goes
            // on to the character check.
            if (pwd.Length < 8)
            {
                errorMessage = ExtensionMethods.GetAppString("L_EMAIL_ACC_ERROR_PWD_LEN", "密码长度至少8位（英文、数字、符号）");
                return false;
            }

            // \W in .NET matches any non-word character, so spaces and punctuation pass, while
            // letters outside a-z/A-Z, such as accented or CJK letters, are word characters
            // outside the listed ranges and make the match fail.
            bool match = Regex.IsMatch(pwd, @"^[a-zA-Z0-9\W_]+$");
            if (!match)
            {
                errorMessage = ExtensionMethods.GetAppString("L_EMAIL_ACC_ERROR_PWD_INVALID", "密码无效（英文、数字、符号）");
                return false;
            }
            return true;
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Checks only that both fields are non-empty; the password format rules are not applied to
        /// login.
        /// </summary>
        private async void HandleLogin(object sender, RoutedEventArgs e)
        {
            // clear
            this.loginErrorMessage.Text = string.Empty;

            if (string.IsNullOrEmpty(this.loginEmailTextBox.Text) ||
                string.IsNullOrEmpty(this.loginPwdTextBox.Password))
            {
                this.loginErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_LOGIN_ERROR_INPUT_ACC_PWD", "请输入账号和密码");
                return;
            }

            // The button stays disabled until the finally block, so double clicks cannot send
            // overlapping login requests while the await is pending.
            this.loginBtn.IsEnabled = false;
            try
            {
                var email = this.loginEmailTextBox.Text;
                var pwd = this.loginPwdTextBox.Password;

                // The server receives the hex digest, which must match the digest stored at
                // registration or reset.
                var md5 = this.EncodePwd(pwd);

                var loginParams = new G_EmailLoginParams
                {
                    Email = email,
                    Password = md5
                };
                var apiResult = await ServerApiHelper.G_EmailLoginAsync(loginParams,
                    AppManager.Current.ServerAppConfig);

                // A result without data is treated as rejected credentials, and the window stays
                // open on the login panel.
                if (apiResult.Data == null)
                {
                    this.loginErrorMessage.Text = ExtensionMethods.GetAppString(
                        "L_EMAIL_ACC_LOGIN_ERROR_INVALID_ACC_PWD", "邮箱或密码错误");
                    return;
                }

                // On success this closes the window, but the finally block still runs afterwards
                // and re-enables the button.
                this.CloseAndSetUserInfo(email, apiResult.Data);
            }
            catch
            {
                // Any exception, including a network failure, shows the same wrong-credentials
                // message as a rejected login.
                this.loginErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_LOGIN_ERROR_INVALID_ACC_PWD", "邮箱或密码错误");
            }
            finally
            {
                this.loginBtn.IsEnabled = true;
            }
        }

        private void HandleForgotPassword(object sender, RoutedEventArgs e)
        {
            this.GotoChangePwd();
        }

        private void HandleGoLogin(object sender, RoutedEventArgs e)
        {
            this.GotoLogin();
        }

        /// <summary>
        /// Validation runs in a fixed order (email, code, new password, format, confirmation), and
        /// only the first failure is shown before returning without a server call.
        /// </summary>
        private async void HandleChangePwd(object sender, RoutedEventArgs e)
        {
            // clear
            this.changeErrorMessage.Text = string.Empty;


            if (string.IsNullOrEmpty(this.changeEmailTextBox.Text))
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_ACC", "请输入邮箱");
                return;
            }
            if (string.IsNullOrEmpty(this.changeCodeTextBox.Text))
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_CODE", "无效验证码");
                return;
            }

            if (string.IsNullOrEmpty(this.changePwdTextBox.Password))
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_NEW_PWD", "请输入新密码");
                return;
            }

            string errorMsg;
            if (!this.CheckPwdFormat(this.changePwdTextBox.Password, out errorMsg))
            {
                this.changeErrorMessage.Text = errorMsg;
                return;
            }

            // Only the confirmation match is checked here; the confirm field's format is covered
            // because it must equal the already-checked password.
            if (this.changePwdTextBox.Password != this.changePwdTextBox2.Password)
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_NEW_PWD_CONFIRM", "两次密码输入不同");
                return;
            }

            // Disabling the button from here to the finally block prevents a second reset request
            // while one is pending.
            this.changeBtn.IsEnabled = false;

            try
            {
                var email = this.changeEmailTextBox.Text;
                var pwd = this.changePwdTextBox.Password;
                var code = this.changeCodeTextBox.Text;

                var md5 = this.EncodePwd(pwd);

                var resetParams = new G_EmailResetPasswordParams
                {
                    Email = email,
                    Code = code,
                    NewPassword = md5
                };
                var apiResult = await ServerApiHelper.G_EmailResetPasswordAsync(resetParams,
                    AppManager.Current.ServerAppConfig);

                // A failed result and an exception produce the same message, so the user cannot
                // tell a wrong code from a connection problem.
                if (!apiResult.IsOk)
                {
                    this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                        "L_EMAIL_ACC_ERROR_CHANGE_PWD_FAILED", "密码修改失败");
                    return;
                }

                // After a successful reset the login panel is shown, but the filled reset fields
                // and any running countdown stay as they were.
                this.GotoLogin();
            }
            catch
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_CHANGE_PWD_FAILED", "密码修改失败");
            }
            finally
            {
                this.changeBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Requests a code for the reset panel; the countdown starts only after the server reports
        /// success.
        /// </summary>
        private async void HandleChangeSendCode(object sender, RoutedEventArgs e)
        {
            // clear
            this.changeErrorMessage.Text = string.Empty;
            if (string.IsNullOrEmpty(this.changeEmailTextBox.Text))
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_ACC", "请输入邮箱");
                return;
            }

            // The flag carries success out of the try block, so the timer starts after the finally
            // has re-enabled the button, and StartResendCodeTimer then disables it again for the
            // countdown.
            var isOk = false;
            this.changeSendCodeBtn.IsEnabled = false;
            try
            {
                var email = this.changeEmailTextBox.Text;

                var sendParams = new G_AliEmailCodeSendParams
                {
                    Email = email,
                    ProductName = AppManager.Current.AppName
                };
                var apiResult = await ServerApiHelper.G_AliEmailCodeSendAsync(sendParams,
                    AppManager.Current.ServerAppConfig);

                // On failure the method returns inside the try, the finally still re-enables the
                // button, and isOk stays false, so no countdown begins and the user can retry at
                // once.
                if (!apiResult.IsOk)
                {
                    this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                        "L_EMAIL_ACC_ERROR_SEND_CODE", "发送验证码失败");
                    return;
                }
                isOk = true;
            }
            catch
            {
                this.changeErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_SEND_CODE", "发送验证码失败");
            }
            finally
            {
                this.changeSendCodeBtn.IsEnabled = true;
            }

            // The countdown starts only on success, which keeps a failed send from locking the
            // button for a minute.
            if (isOk)
            {
                this.StartResendCodeTimer();
            }
        }




        private void HandleGoRegister(object sender, RoutedEventArgs e)
        {
            this.GotoRegister();
        }



        /// <summary>
        /// Same send-code flow as the reset panel, with the registration panel's own email box,
        /// error text and timer, plus analytics events.
        /// </summary>
        private async void HandleRegisterSendCode(object sender, RoutedEventArgs e)
        {
            // clear
            this.registerErrorMessage.Text = string.Empty;
            if (string.IsNullOrEmpty(this.registerEmailTextBox.Text))
            {
                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_ACC", "请输入邮箱");
                return;
            }

            var isOk = false;
            this.registerSendCodeBtn.IsEnabled = false;
            try
            {
                var email = this.registerEmailTextBox.Text;
                var sendParams = new G_AliEmailCodeSendParams
                {
                    Email = email,
                    ProductName = AppManager.Current.AppName
                };
                var apiResult = await ServerApiHelper.G_AliEmailCodeSendAsync(sendParams,
                    AppManager.Current.ServerAppConfig);

                if (!apiResult.IsOk)
                {
                    this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                        "L_EMAIL_ACC_ERROR_SEND_CODE", "发送验证码失败");
                    return;
                }

                isOk = true;
            }
            catch
            {
                // The failure event is sent only when an exception is thrown; a server result that
                // is not OK shows the message without sending it.
                AppManager.Current.Analysis.SendLoginStepEvent("EmailAccount_SendRegisterCode_Failed");

                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_SEND_CODE", "发送验证码失败");
            }
            finally
            {
                this.registerSendCodeBtn.IsEnabled = true;
            }

            // The success event and the countdown both wait until the finally block has run,
            // matching the reset panel's ordering.
            if (isOk)
            {
                AppManager.Current.Analysis.SendLoginStepEvent("EmailAccount_SendRegisterCode_Success");

                this.StartResendRegisterCodeTimer();
            }

        }

        /// <summary>
        /// Validates email, code, password, format and confirmation in that order, stopping at the
        /// first failure; the code has to come from HandleRegisterSendCode, which sends it to the
        /// same email.
        /// </summary>
        private async void HandleRegister(object sender, RoutedEventArgs e)
        {
            // clear
            this.registerErrorMessage.Text = string.Empty;


            if (string.IsNullOrEmpty(this.registerEmailTextBox.Text))
            {
                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_ACC", "请输入邮箱");
                return;
            }
            if (string.IsNullOrEmpty(this.registerCodeTextBox.Text))
            {
                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_CODE", "无效验证码");
                return;
            }

            if (string.IsNullOrEmpty(this.registerPwdTextBox.Password))
            {
                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_PWD", "请输入密码");
                return;
            }

            string errorMsg;
            if (!this.CheckPwdFormat(this.registerPwdTextBox.Password, out errorMsg))
            {
                this.registerErrorMessage.Text = errorMsg;
                return;
            }

            // Exact string comparison, so a confirmation that differs only in case or in trailing
            // spaces is rejected.
            if (this.registerPwdTextBox.Password != this.registerPwdTextBox2.Password)
            {
                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_INVALID_NEW_PWD_CONFIRM", "两次密码输入不同");
                return;
            }

            this.registerBtn.IsEnabled = false;
            try
            {
                var email = this.registerEmailTextBox.Text;
                var pwd = this.registerPwdTextBox.Password;
                var code = this.registerCodeTextBox.Text;

                var md5 = this.EncodePwd(pwd);

                // Besides the hashed password, the request carries the login platform string for
                // email accounts and the running app's platform name.
                var regParams = new G_EmailCodeRegisterParams
                {
                    Email = email,
                    Code = code,
                    Password = md5,
                    LoginPlatform = AccountType.Email.GetLoginPlatformString(),
                    PlatformType = AppManager.Current.AppInfo.Platform.ToString()
                };
                var apiResult = await ServerApiHelper.G_EmailCodeRegisterAsync(regParams,
                    AppManager.Current.ServerAppConfig);

                if (!apiResult.IsOk)
                {
                    // Contains is ordinal and case-sensitive, so only a message with exactly this
                    // lowercase phrase shows the email-exists text; a null message gives null
                    // through ?., which does not equal true, so it falls through to the generic
                    // failure.
                    if (apiResult.Message?.Contains("email has been used") == true)
                    {
                        this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                            "L_EMAIL_ACC_ERROR_REGISTER_EMAIL_EXISTS", "邮箱已注册");
                        return;
                    }


                    this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                        "L_EMAIL_ACC_ERROR_REGISTER_FAILED", "注册失败");
                    return;
                }

                // Registration does not sign the user in; it switches to the login panel, where
                // the new password must be entered again.
                this.GotoLogin();

                AppManager.Current.Analysis.SendLoginStepEvent("EmailAccount_Register_Success");
            }
            catch
            {
                // As with the send-code handler, this failure event covers only thrown exceptions,
                // not results that are not OK.
                AppManager.Current.Analysis.SendLoginStepEvent("EmailAccount_Register_Failed");

                this.registerErrorMessage.Text = ExtensionMethods.GetAppString(
                    "L_EMAIL_ACC_ERROR_REGISTER_FAILED", "注册失败");
            }
            finally
            {
                this.registerBtn.IsEnabled = true;
            }
        }


        #endregion

    }
}
