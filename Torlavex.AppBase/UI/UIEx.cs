using System;
using System.Windows;

namespace Torlavex.UI
{
    public static class UIEx
    {
        /// <summary>The app's resource string for the key when it has one, else the default; args fill its {0}, {1}...</summary>
        public static string GetAppString(string key, string defaultValue, params object[] args)
        {
            var text = Application.Current?.TryFindResource(key) as string ?? defaultValue;
            return args is { Length: > 0 } ? string.Format(text, args) : text;
        }

        /// <summary>Runs the function on the app's UI thread and returns its result.</summary>
        public static T RunOnUI<T>(Func<T> func)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher is null || dispatcher.CheckAccess() ? func() : dispatcher.Invoke(func);
        }
    }
}
