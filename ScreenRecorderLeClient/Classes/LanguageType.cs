/*
 * Each member carries its native-script name and a short code through LanguageAttribute, so code
 * reading a member's attribute gets both the menu text and the code for that language.
 */
using System;

namespace ScreenRecorderLeClient.Classes
{
    /// <summary>
    /// The sixteen UI languages, in the order and with the codes of the language library.
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// The enum values run from 0 in declaration order, so inserting or reordering members
        /// changes the number any stored value maps to.
        /// </summary>
        [Language(DisplayName = "简体中文", RegionCode = "zh")] Chinese,
        [Language(DisplayName = "English", RegionCode = "en")] English,
        [Language(DisplayName = "Deutsch", RegionCode = "de")] German,
        [Language(DisplayName = "Español", RegionCode = "es")] Spanish,
        [Language(DisplayName = "Français", RegionCode = "fr")] French,
        [Language(DisplayName = "हिन्दी", RegionCode = "hi")] Hindi,
        [Language(DisplayName = "Italiano", RegionCode = "it")] Italian,
        [Language(DisplayName = "日本語", RegionCode = "ja")] Japanese,
        [Language(DisplayName = "한국어", RegionCode = "ko")] Korean,
        [Language(DisplayName = "Polski", RegionCode = "pl")] Polish,
        [Language(DisplayName = "Português", RegionCode = "pt")] Portuguese,
        [Language(DisplayName = "Русский", RegionCode = "ru")] Russian,
        [Language(DisplayName = "ไทย", RegionCode = "th")] Thai,
        [Language(DisplayName = "Türkçe", RegionCode = "tr")] Turkish,
        /// <summary>
        /// Traditional Chinese uses "tw" rather than a "zh" variant, so a lookup by code must use
        /// exactly this string.
        /// </summary>
        [Language(DisplayName = "繁體中文", RegionCode = "tw")] TraditionalChinese,
        [Language(DisplayName = "Tiếng Việt", RegionCode = "vi")] Vietnamese
    }

    /// <summary>
    /// Allowed only on fields, which for an enum means its members; AllowMultiple defaults to
    /// false, so each member has at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LanguageAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string RegionCode { get; set; }
    }
}
