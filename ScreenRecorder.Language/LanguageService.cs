/*
 * Keeps a single process-wide instance that switches the application's UI language by swapping one
 * resource dictionary in the application's merged dictionaries. Setting Language reduces the value
 * to a supported two-letter code, falling back to "en". It then loads Lang_{code}.xaml from the
 * ScreenRecorder.Language assembly, adds it, and removes the dictionary it added last time.
 * Finally it updates CurrentItem and raises LanguageChangedHandler and PropertyChanged. The
 * language list is built once in the constructor, and CurrentItem is matched against it by
 * RegionCode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ScreenRecorder.Language
{
    /// <summary>
    /// 语言服务类，用于管理多语言切换
    /// 支持：繁体中文、简体中文、英文、德语、西班牙语、法语、印地语、意大利语、日语、韩语、波兰语、葡萄牙语、俄语、泰语、土耳其语、越南语
    /// </summary>
    public sealed class LanguageService : INotifyPropertyChanged
    {
        #region 单例模式

        /// <summary>
        /// Lazy with the default mode creates the instance once, on the first read of Instance,
        /// even if several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<LanguageService> LazyInstance =
            new Lazy<LanguageService>(() => new LanguageService());

        /// <summary>
        /// 获取语言服务的单例实例
        /// </summary>
        public static LanguageService Instance => LazyInstance.Value;

        #endregion

        #region 事件

        /// <summary>
        /// 语言变更事件处理委托
        /// </summary>
        /// <param name="language">新的语言代码</param>
        public delegate void LanguageChangedEvent(string language);

        /// <summary>
        /// 语言变更通知事件
        /// </summary>
        public event LanguageChangedEvent LanguageChangedHandler;

        /// <summary>
        /// 属性变更通知事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region 字段

        private readonly List<LanguageModel> _languageList;
        /// <summary>
        /// Only the dictionary this service added is tracked, so a switch removes exactly that one
        /// and leaves other merged dictionaries alone.
        /// </summary>
        private ResourceDictionary _activeLanguageDictionary;
        /// <summary>
        /// Stays null until the setter first runs, so the first assignment never matches the
        /// equality check and always loads a dictionary.
        /// </summary>
        private string _language;
        private LanguageModel _currentItem;

        #endregion

        #region 构造函数

        /// <summary>
        /// 私有构造函数，初始化语言服务
        /// </summary>
        private LanguageService()
        {
            _languageList = BuildLanguageList();
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取支持的语言列表
        /// </summary>
        public IEnumerable<LanguageModel> LanguageList => _languageList;

        /// <summary>
        /// 获取或设置当前语言
        /// </summary>
        public string Language
        {
            get => _language;
            set
            {
                // Examples: "zh-CN" becomes "zh", "FR" becomes "fr", and null, whitespace or an
                // unsupported code such as "xx" becomes "en".
                var normalizedLanguage = NormalizeLanguage(value);

                // Compares after normalizing, so setting "en-US" while "en" is active does nothing
                // and raises no events.
                if (string.Equals(_language, normalizedLanguage, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Throws InvalidOperationException when there is no Application, before the merged
                // dictionaries or any field are changed.
                var newDictionary = LoadLanguageDictionary(normalizedLanguage);
                var mergedDictionaries = Application.Current.Resources.MergedDictionaries;

                if (newDictionary != null)
                {
                    // The new dictionary is added before the old one is removed, so keys stay
                    // resolvable during the swap. Being appended last also makes it the first one
                    // LanguageHelper.GetValue checks.
                    mergedDictionaries.Add(newDictionary);
                }

                if (_activeLanguageDictionary != null)
                {
                    mergedDictionaries.Remove(_activeLanguageDictionary);
                }

                _activeLanguageDictionary = newDictionary;
                _language = normalizedLanguage;

                // Every code accepted by LanguageCodeExists has a matching RegionCode in the list,
                // so this finds an entry for any normalized value.
                CurrentItem = _languageList.FirstOrDefault(item =>
                    string.Equals(item.RegionCode, normalizedLanguage, StringComparison.OrdinalIgnoreCase));

                // Handlers get the normalized code and run after the dictionary swap, so resource
                // lookups inside them already see the new language.
                LanguageChangedHandler?.Invoke(_language);
                OnPropertyChanged(nameof(Language));
                OnPropertyChanged(nameof(CurrentItem));
            }
        }

        /// <summary>
        /// 获取当前选中的语言项
        /// </summary>
        public LanguageModel CurrentItem
        {
            // Falls back to a lookup by Language when no item is stored. Before any language is
            // set, Language is null and nothing matches, so the result is null and is not cached,
            // and later reads try again.
            get => _currentItem ?? (_currentItem = _languageList.FirstOrDefault(item =>
                string.Equals(item.RegionCode, Language, StringComparison.OrdinalIgnoreCase)));
            private set => _currentItem = value;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 规范化语言代码
        /// </summary>
        private static string NormalizeLanguage(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return "en";
            }

            // 处理带区域的语言代码，如 zh-CN -> zh
            var parts = language.Split('-');
            // Only the text before the first hyphen is kept, so "zh-TW" becomes "zh" (Simplified
            // Chinese). Traditional Chinese is reached only by passing "tw" itself.
            var code = parts[0].ToLowerInvariant();

            // 验证支持的语言代码
            return LanguageCodeExists(code) ? code : "en";
        }

        /// <summary>
        /// 检查语言代码是否存在
        /// </summary>
        private static bool LanguageCodeExists(string code)
        {
            // The match is case-sensitive, which works because the caller lower-cases the code
            // first. This set must stay equal to the RegionCodes in BuildLanguageList, or
            // CurrentItem becomes null for an accepted code.
            return code == "de" || code == "en" || code == "es" || code == "fr" || code == "hi"
                || code == "it" || code == "ja" || code == "ko" || code == "pl" || code == "pt"
                || code == "ru" || code == "th" || code == "tr" || code == "tw" || code == "vi"
                || code == "zh";
        }

        /// <summary>
        /// 加载语言资源字典
        /// </summary>
        private static ResourceDictionary LoadLanguageDictionary(string languageCode)
        {
            if (Application.Current == null)
            {
                throw new InvalidOperationException("Application 尚未初始化。");
            }

            // Builds a relative pack-style URI into the ScreenRecorder.Language assembly; for
            // example "ja" gives Resources/Lang_ja.xaml. Setting Source loads the XAML right away
            // and throws if that resource does not exist.
            var dictionaryUri = new Uri(
                $"/ScreenRecorder.Language;component/Resources/Lang_{languageCode}.xaml",
                UriKind.Relative);

            return new ResourceDictionary { Source = dictionaryUri };
        }

        /// <summary>
        /// 构建语言列表
        /// </summary>
        private static List<LanguageModel> BuildLanguageList()
        {
            // Val runs 0 to 15 in list order, but LanguageModel.CompareTo sorts by FieldName, so
            // sorting the list does not keep Val order.
            return new List<LanguageModel>
            {
                new LanguageModel { Val = 0, FieldName = "Chinese", DisplayName = "简体中文", RegionCode = "zh" },
                new LanguageModel { Val = 1, FieldName = "English", DisplayName = "English", RegionCode = "en" },
                new LanguageModel { Val = 2, FieldName = "German", DisplayName = "Deutsch", RegionCode = "de" },
                new LanguageModel { Val = 3, FieldName = "Spanish", DisplayName = "Español", RegionCode = "es" },
                new LanguageModel { Val = 4, FieldName = "French", DisplayName = "Français", RegionCode = "fr" },
                new LanguageModel { Val = 5, FieldName = "Hindi", DisplayName = "हिन्दी", RegionCode = "hi" },
                new LanguageModel { Val = 6, FieldName = "Italian", DisplayName = "Italiano", RegionCode = "it" },
                new LanguageModel { Val = 7, FieldName = "Japanese", DisplayName = "日本語", RegionCode = "ja" },
                new LanguageModel { Val = 8, FieldName = "Korean", DisplayName = "한국어", RegionCode = "ko" },
                new LanguageModel { Val = 9, FieldName = "Polish", DisplayName = "Polski", RegionCode = "pl" },
                new LanguageModel { Val = 10, FieldName = "Portuguese", DisplayName = "Português", RegionCode = "pt" },
                new LanguageModel { Val = 11, FieldName = "Russian", DisplayName = "Русский", RegionCode = "ru" },
                new LanguageModel { Val = 12, FieldName = "Thai", DisplayName = "ไทย", RegionCode = "th" },
                new LanguageModel { Val = 13, FieldName = "Turkish", DisplayName = "Türkçe", RegionCode = "tr" },
                new LanguageModel { Val = 14, FieldName = "TraditionalChinese", DisplayName = "繁體中文", RegionCode = "tw" },
                new LanguageModel { Val = 15, FieldName = "Vietnamese", DisplayName = "Tiếng Việt", RegionCode = "vi" }
            };
        }

        /// <summary>
        /// 触发属性变更通知
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising the event a no-op when nothing has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
