/*
 * Looks up a localized string by key in the application's merged resource dictionaries. It returns
 * an empty string for a blank key, and returns the key itself when there is no running
 * application, no dictionary holds the key, the stored value is null, or the lookup throws.
 */
using System;
using System.Linq;
using System.Windows;

namespace ScreenRecorder.Language
{
    /// <summary>
    /// 语言辅助类
    /// </summary>
    public static class LanguageHelper
    {
        public static string GetValue(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            try
            {
                var app = Application.Current;
                if (app == null)
                {
                    return key;
                }

                var mergedDictionaries = app.Resources.MergedDictionaries;

                // Searching from the end means the most recently added dictionary wins, which is
                // where LanguageService puts the active language dictionary.
                for (var i = mergedDictionaries.Count - 1; i >= 0; i--)
                {
                    var dictionary = mergedDictionaries[i];
                    if (dictionary.Contains(key))
                    {
                        return dictionary[key]?.ToString() ?? key;
                    }
                }
            }
            catch (Exception)
            {
                // 忽略异常，返回默认值
            }

            return key;
        }
    }
}
