using System;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase;
using Torlavex.Models.App;

namespace AccountExample
{
    public partial class MainWindow : Window
    {
        private readonly AccountManager _accounts = AppManager.Current.AccountManager;

        public MainWindow()
        {
            InitializeComponent();
            // The state may change on another thread.
            _accounts.LoginStateChanged += (s, e) => Dispatcher.Invoke(ShowUser);
            ShowUser();
        }

        /// <summary>Signs in again from the login cache, else as this device.</summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!await _accounts.LoginByCacheAsync())
            {
                await _accounts.LoginWithAccountNameAsync(AccountType.Device.ToString(), this);
            }
        }

        /// <summary>The chosen account: the email login window.</summary>
        private async void OnEmailLogin(object sender, RoutedEventArgs e) => await Login(() => _accounts.LoginAsync(this));

        private async void OnEvritraLogin(object sender, RoutedEventArgs e) =>
            await Login(() => _accounts.LoginWithAccountNameAsync(AccountType.Evritra.ToString(), this));

        private async Task Login(Func<Task<bool>> login)
        {
            try
            {
                await login();
            }
            catch (LoginException ex)
            {
                MessageBox.Show(this, ex.Message, Title);
            }
        }

        private void ShowUser()
        {
            var user = _accounts.User;
            userText.Text = user is null
                ? "Not signed in"
                : $"{user.AccountType}: {user.Name ?? user.LoginId}\nID {user.Id}\nVIP: {(user.IsVip ? "yes" : "no")}";
        }
    }
}
