using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Torlavex.Common;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    /// <summary>
    /// Holds the registered accounts and the signed-in user. The user is written to a cache file in
    /// the data folder, so the next start signs in again with LoginByCacheAsync.
    /// </summary>
    public class AccountManager : IAccountManager
    {
        /// <summary>
        /// Keyed by registration name, and registering a name again replaces the old entry. Lookups
        /// elsewhere use AccountType.ToString() as the name.
        /// </summary>
        private readonly Dictionary<string, IAccount> _accounts = new Dictionary<string, IAccount>();
        private readonly Dictionary<string, object> _attachedValues = new Dictionary<string, object>();
        /// <summary>
        /// One provider per source account type, and enabling another for the same type replaces
        /// the first.
        /// </summary>
        private readonly Dictionary<AccountType, IDeviceVipMigrationProvider> _migrationProviders = new Dictionary<AccountType, IDeviceVipMigrationProvider>();
        private readonly string _userFile;
        private readonly string _promptFile;
        private string _currentAccountName;

        public AccountManager(string dataFolder)
        {
            // Created up front so the cache and prompt files can be written without a missing
            // folder.
            Directory.CreateDirectory(dataFolder);
            _userFile = Path.Combine(dataFolder, "account.json");
            _promptFile = Path.Combine(dataFolder, "vip_migration_prompts.txt");
        }

        public User User { get; private set; }

        /// <summary>
        /// Depends only on User, so during Logging the previous user still counts as signed in.
        /// </summary>
        public bool IsLogin => User != null;

        public LoginState LoginState { get; private set; }

        public event EventHandler LoginStateChanged;

        public event EventHandler<UserChangingEventArgs> UserChanging;

        public void RegisterAccount(string name, IAccount account) => _accounts[name] = account;

        public void SetCurrentAccount(string name)
        {
            if (GetAccount(name) is null) throw new LoginException(name + " login method not registered.");
            _currentAccountName = name;
        }

        public IAccount GetAccount(string name) => name != null && _accounts.TryGetValue(name, out var account) ? account : null;

        /// <summary>Signs in with the account chosen by SetCurrentAccount.</summary>
        public Task<bool> LoginAsync(Window parentWindow = null) => LoginWithAccountNameAsync(_currentAccountName, parentWindow);

        public async Task<bool> LoginWithAccountNameAsync(string name, Window parentWindow)
        {
            // An unregistered name throws before the login state changes.
            var account = GetAccount(name) ?? throw new LoginException(name + " login method not registered.");
            SetLoginState(LoginState.Logging);
            User user = null;
            try
            {
                // If the account throws, the finally block still resets the state and the
                // exception reaches the caller.
                user = await account.LoginAsync(parentWindow);
            }
            finally
            {
                // A refused or abandoned login leaves the previous user signed in.
                if (user is null) SetLoginState(IsLogin ? LoginState.Login : LoginState.Logout);
            }

            if (user is null) return false;
            SetUser(user);
            return true;
        }

        public async Task<bool> LoginByCacheAsync()
        {
            var cached = ReadCachedUser();
            // The cached account type selects the registration. With none, this returns false and
            // keeps the cache file.
            var account = cached is null ? null : GetAccount(cached.AccountType.ToString());
            if (account is null) return false;

            User user;
            try
            {
                user = await account.UpdateUserAsync(cached);
            }
            catch (LoginException ex)
            {
                TorlavexDev.Logger.Error(ex, nameof(LoginByCacheAsync));
                user = null;
            }
            catch (Exception ex)
            {
                // The server could not be asked: the cached user is used offline until a refresh.
                TorlavexDev.Logger.Error(ex, nameof(LoginByCacheAsync));
                user = cached;
                // A set OfflineTime keeps the overseas migration prompt from showing, because its
                // CanShow requires OfflineTime to be null.
                user.OfflineTime = DateTime.Now;
            }

            if (user is null)
            {
                File.Delete(_userFile);
                return false;
            }

            SetUser(user);
            return true;
        }

        public void UpdateUser(User user) => SetUser(user);

        /// <summary>Ends the user's session; a kept login (the device account) stays signed in.</summary>
        public async Task LogoutAsync()
        {
            var account = User is null ? null : GetAccount(User.AccountType.ToString());
            // A kept login returns with the user, the cache file and the state unchanged.
            if (account?.KeepLogin == true) return;
            if (account != null) await account.LogoutAsync();

            User = null;
            File.Delete(_userFile);
            SetLoginState(LoginState.Logout);
        }

        public void SetAttachedPropertyValue(string key, object value)
        {
            // Only the attached values are locked, and the other collections are not.
            lock (_attachedValues) _attachedValues[key] = value;
        }

        public object GetAttachedPropertyValueOrDefault(string key, object defaultValue)
        {
            lock (_attachedValues) return _attachedValues.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public void EnableVipMigrationPrompt(IDeviceVipMigrationProvider provider) => _migrationProviders[provider.SourceAccountType] = provider;

        public void DisableVipMigrationPrompt(AccountType sourceAccountType) => _migrationProviders.Remove(sourceAccountType);

        /// <summary>
        /// Called by the billing side once an order is paid. The first enabled provider whose
        /// device user paid it offers to move the membership, once per order. Returns its outcome,
        /// or null when no prompt was shown.
        /// </summary>
        public async Task<DeviceVipMigrationOutcome?> OnPaidOrderAsync(string orderId, PayType payType, Window owner = null)
        {
            // Copied, so providers enabled or disabled during the awaits below don't break the
            // loop.
            foreach (var provider in _migrationProviders.Values.ToList())
            {
                try
                {
                    if (!provider.CanShow(this)) continue;
                    var deviceUser = await provider.GetDeviceUserAsync(this);
                    if (deviceUser is null || !await provider.IsPaidOrderEligibleAsync(this, deviceUser, orderId, payType)) continue;

                    var key = provider.GetPromptStorageKey(deviceUser.Id, deviceUser.LoginId, payType, orderId);
                    var shownKeys = File.Exists(_promptFile) ? File.ReadAllLines(_promptFile).ToList() : new List<string>();
                    if (shownKeys.Contains(key)) continue;
                    // Recorded before the prompt is shown, so the order counts as shown even if
                    // the steps below throw. The exception is then logged and the next provider is
                    // tried.
                    File.AppendAllLines(_promptFile, new[] { key });

                    var outcome = await provider.EnsureTargetAccountAsync(this, owner)
                        ? await provider.ShowMigrationAsync(this, owner)
                        : DeviceVipMigrationOutcome.Cancelled;
                    // A deferred migration may still be offered again.
                    if (outcome == DeviceVipMigrationOutcome.Deferred) File.WriteAllLines(_promptFile, shownKeys);
                    return outcome;
                }
                catch (Exception ex)
                {
                    TorlavexDev.Logger.Error(ex, nameof(OnPaidOrderAsync));
                }
            }

            // Null means no provider showed a prompt, including when every provider threw.
            return null;
        }

        private void SetUser(User user)
        {
            var e = new UserChangingEventArgs(user);
            // Handlers may replace NewUser, and the replacement is what gets stored and written to
            // the cache.
            UserChanging?.Invoke(this, e);
            User = e.NewUser;
            File.WriteAllText(_userFile, JsonConvert.SerializeObject(User));
            SetLoginState(LoginState.Login);
        }

        private User ReadCachedUser()
        {
            try
            {
                // Only JSON errors count as having no cache, and file errors reach the caller.
                return File.Exists(_userFile) ? JsonConvert.DeserializeObject<User>(File.ReadAllText(_userFile)) : null;
            }
            catch (JsonException ex)
            {
                TorlavexDev.Logger.Error(ex, nameof(ReadCachedUser));
                return null;
            }
        }

        private void SetLoginState(LoginState state)
        {
            // The event fires only on an actual change.
            if (LoginState == state) return;
            LoginState = state;
            LoginStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
