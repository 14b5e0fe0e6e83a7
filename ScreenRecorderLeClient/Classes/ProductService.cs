using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ScreenRecorderLeClient.Classes
{
    /// <summary>
    /// Data of the More page: the version and the products listed in Resources/Products.json, with
    /// their texts in the current UI language.
    /// </summary>
    public class ProductService : BaseService
    {
        public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public List<ProductModel> Products { get; }

        public ProductService()
        {
            using (var reader = new StreamReader(Application.GetResourceStream(new Uri("/ScreenRecorderLeClient;component/Resources/Products.json", UriKind.Relative)).Stream))
            {
                Products = JsonConvert.DeserializeObject<List<ProductModel>>(reader.ReadToEnd());
            }
            ApplyLanguage(ScreenRecorder.Language.LanguageService.Instance.Language);
            ScreenRecorder.Language.LanguageService.Instance.LanguageChangedHandler += ApplyLanguage;
        }

        /// <summary>
        /// Uses the entry for the language code, else the English one.
        /// </summary>
        private void ApplyLanguage(string language)
        {
            foreach (var product in Products)
            {
                if (!product.MultiLanguageDictionary.TryGetValue(language ?? "en", out var info))
                {
                    product.MultiLanguageDictionary.TryGetValue("en", out info);
                }
                product.DisplayName = info?.DisplayName;
                product.Description = info?.Description;
            }
        }
    }

    /// <summary>
    /// A product's name and description in one language.
    /// </summary>
    public class ProductInformationModel
    {
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }
    }
}
