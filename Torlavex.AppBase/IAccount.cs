using System;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    /// <summary>
    /// One way of signing in, registered with the account manager under its account type's name.
    /// </summary>
    public interface IAccount
    {
        /// <summary>True when a logout leaves this account's user signed in.</summary>
        bool KeepLogin { get; }

        /// <summary>Signs in; null when the user gave up.</summary>
        Task<User> LoginAsync(Window parentWindow = null);

        /// <summary>Reads the stored user again; null when its session has ended.</summary>
        Task<User> UpdateUserAsync(User user);

        Task LogoutAsync();
    }

    /// <summary>Marks an account that signs in as this machine rather than as a person.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeviceAccountAttribute : Attribute
    {
    }

    public static class AccountEx
    {
        public static bool IsDeviceAccount(this IAccount account) =>
            account.GetType().IsDefined(typeof(DeviceAccountAttribute), true);
    }

    /// <summary>Fills the options of an account or service being registered.</summary>
    public delegate void InitFunction<T>(T options);

    /// <summary>A sign-in that was refused.</summary>
    public class LoginException : Exception
    {
        public LoginException(string message) : base(message)
        {
        }
    }

    /// <summary>A request that failed before anything was sent, so the server did not act on it.</summary>
    public class RequestNotSentException : Exception
    {
        public RequestNotSentException(Exception inner) : base(inner.Message, inner)
        {
        }
    }

    public class UserChangingEventArgs : EventArgs
    {
        /// <summary>The user about to be stored; handlers may change it.</summary>
        public User NewUser { get; }

        public UserChangingEventArgs(User newUser)
        {
            NewUser = newUser;
        }
    }
}
