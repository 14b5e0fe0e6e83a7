/*
 * Keeps the application's current UI language and brings the matching XAML resource dictionary to
 * the front of the application's merged dictionaries. The language list is built once, by
 * reflecting over the LanguageType enum fields that carry a LanguageAttribute, and is then sorted.
 * Setting Language finds a list entry by the text before the first '-', falling back to "en". It
 * then moves the matching dictionary to the end of the merged list and raises
 * LanguageChangedHandler and PropertyChanged. CurrentItem and Language set each other: assigning a
 * LanguageModel to CurrentItem sets Language, while Language assigns CurrentItem a string, which
 * only looks the entry up.
 */
using GalaSoft.MvvmLight;
using HandyControl.Tools.Extension;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Markup;
using System.Windows.Threading;
using Application = System.Windows.Application;
using ListBox = System.Windows.Controls.ListBox;

namespace ScreenRecorderLeClient.Classes
{
    public class LanguageService : BaseService
    {
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static LanguageService _instance;

        public static LanguageService Instance 
        { 
            get 
            {
                if (_instance == null)
                {
                    _instance = new LanguageService();
                }
                return _instance;
            }
        }
        private List<LanguageModel> _languageList;

        public LanguageService()
        {
           
        }

        public IEnumerable<LanguageModel> LanguageList
        {
            get
            {
                // Built only on the first read, and later reads return the same list. Only enum
                // fields with a LanguageAttribute become entries, and the first attribute found
                // supplies the display name and region code.
                if (_languageList == null)
                {
                    _languageList = new List<LanguageModel>();
                    var languageType = typeof(LanguageType);
                    var lst = Enum.GetValues(languageType);
                    foreach (var item in lst)
                    {
                        var fieldInfo = languageType.GetField(item.ToString());
                        var languageAttrs = fieldInfo.GetCustomAttributes(typeof(LanguageAttribute), false);
                        if (languageAttrs != null && languageAttrs.Length > 0)
                        {
                            var langAttr = (LanguageAttribute)languageAttrs[0];
                            _languageList.Add(new LanguageModel()
                            {
                                Val = (int)item,
                                FieldName = item.ToString(),
                                DisplayName = langAttr.DisplayName,
                                RegionCode = langAttr.RegionCode
                            });
                        }
                    }
                    // Sort uses LanguageModel's default comparer, so List.Sort throws
                    // InvalidOperationException unless LanguageModel implements IComparable.
                    _languageList.Sort();
                }
                return _languageList;
            }
        }
        private string _language;

        public delegate void LanguageChangedEvent(string region);

        public event LanguageChangedEvent LanguageChangedHandler;
        public string Language
        {
            get { return _language; }
            set
            {
                _language = value;
                // Only the text before the first '-' is matched, so "zh-CN" gives "zh", and a
                // value without '-' is used whole. Assigning null throws here.
                var region = value.Split('-')[0];
                // Contains is a substring test, so any RegionCode that contains the prefix
                // matches, not only an exact one.
                var languageModel = LanguageList.FirstOrDefault(item => item.RegionCode.Contains(region));
                // When the region is unknown, the stored language becomes "en", but listeners
                // below still receive the original value.
                if (languageModel == null)
                {
                    _language = "en";
                    CurrentItem = _language;
                }
                else if (languageModel != CurrentItem)
                {
                    // CurrentItem is given a string, so its setter only looks the entry up and
                    // does not assign Language again.
                    CurrentItem = _language;
                }

                var lst = new List<ResourceDictionary>();
                foreach (var item in Application.Current.Resources.MergedDictionaries)
                {
                    lst.Add(item);
                }
                // The dictionary is found by its Source string, so "de-DE" looks for
                // "Resources/Languages/de.xaml". Equals is ordinal and case-sensitive, so the path
                // must match the declared Source exactly.
                var requestedCulture = @"Resources/Languages/" + _language.Split('-')[0] + ".xaml";
                var xamlFile = lst.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                if (xamlFile == null)
                {
                    // If no dictionary for the language is merged, the English dictionary is used
                    // instead.
                    requestedCulture = @"Resources/Languages/en.xaml";
                    xamlFile = lst.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
                }
                // Removing and re-adding places the dictionary last, and WPF resolves duplicate
                // keys from the last merged dictionary, so its strings win. The dictionary must
                // already be merged, because it is only found here and never loaded.
                Application.Current.Resources.MergedDictionaries.Remove(xamlFile);
                Application.Current.Resources.MergedDictionaries.Add(xamlFile);

                // Listeners receive the value as assigned, not the "en" fallback.
                LanguageChangedHandler?.Invoke(value);
                OnPropertyChanged("Language");
            }
        }
        private LanguageModel _currentItem;

        public object CurrentItem
        {
            get
            {
                if (_currentItem == null)
                {
                    // Matches RegionCode exactly against the prefix of Language, so Language must
                    // be set before the first read.
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(Language.Split('-')[0]));
                }

                return _currentItem;
            }
            set
            {
                // A string only looks the entry up by exact RegionCode. If nothing matches,
                // _currentItem stays null, and the next read retries from Language.
                if (value is string region)
                {
                    _currentItem = LanguageList.FirstOrDefault(item => item.RegionCode.Equals(region.Split('-')[0]));
                }
                else if (value is LanguageModel languageModel)
                {
                    // The Language setter runs first and may look up an entry itself; _currentItem
                    // is then overwritten with the exact model that was passed in.
                    Language = languageModel.RegionCode;
                    _currentItem = languageModel;
                }
                OnPropertyChanged("CurrentItem");
            }
        }
    }
}
