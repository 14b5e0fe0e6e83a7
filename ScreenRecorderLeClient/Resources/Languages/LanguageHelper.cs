/*
 * Looks up a string by key in the application's last merged resource dictionary. If the lookup
 * fails for any reason, the key itself is returned.
 */
using System;

namespace ScreenRecorderLeClient.Resources.Languages
{
    public static class LanguageHelper
    {
        public static string GetValue(string key)
        {
            try
            {
                return System.Windows.Application.Current.Resources.MergedDictionaries[System.Windows.Application.Current.Resources.MergedDictionaries.Count - 1][key].ToString();
            }
            catch (Exception)
            {
                return key;
            }
        }
    }
}
