using System;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public interface IAccountManager
    {
        /// <summary>The signed-in user, or null.</summary>
        User User { get; }

        bool IsLogin { get; }

        event EventHandler LoginStateChanged;

        /// <summary>Raised before a new or refreshed user is stored; handlers may change NewUser.</summary>
        event EventHandler<UserChangingEventArgs> UserChanging;

        void RegisterAccount(string name, IAccount account);

        /// <summary>Chooses the account that LoginAsync signs in with.</summary>
        void SetCurrentAccount(string name);

        /// <summary>The account registered under the name, or null.</summary>
        IAccount GetAccount(string name);

        Task<bool> LoginWithAccountNameAsync(string name, Window parentWindow);

        /// <summary>Signs the cached user in again through its account; false when there is none to use.</summary>
        Task<bool> LoginByCacheAsync();

        void UpdateUser(User user);

        void SetAttachedPropertyValue(string key, object value);

        object GetAttachedPropertyValueOrDefault(string key, object defaultValue);

        void EnableVipMigrationPrompt(IDeviceVipMigrationProvider provider);

        void DisableVipMigrationPrompt(AccountType sourceAccountType);
    }
}
