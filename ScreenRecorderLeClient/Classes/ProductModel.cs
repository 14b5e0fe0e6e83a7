/*
 * Describes a product read from JSON with Json.NET: a field name, a hyperlink, per-language
 * information keyed by string, and a Base64 thumbnail. DisplayName and Description are plain
 * settable properties that raise PropertyChanged, so bound views update when they change.
 * ThumbBitmapSource decodes the Base64 thumbnail into a new WPF image on every read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace ScreenRecorderLeClient.Classes
{
    public class ProductModel:System.ComponentModel.INotifyPropertyChanged
    {
        [JsonProperty("FieldName")]
        public string FieldName { get;set; }

        [JsonProperty("ProductHyperLink")]
        public string ProductHyperLink { get; set; }
        [JsonProperty("MultiLanguageDictionary")]
        public Dictionary<string,ProductInformationModel> MultiLanguageDictionary { get; set; }
        private string _displayName;
        private string _description;
        [JsonProperty("ThumbBase64")]
        public string ThumbBase64 { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string DisplayName { get
            {
                return _displayName;
            }
            set 
            {
                _displayName = value;
                // The null check skips raising the event when no handler is attached.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayName"));
                }
            } }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Description"));
                }
            }
        }
        public System.Windows.Media.Imaging.BitmapSource ThumbBitmapSource
        {
            get
            {
                // A null, empty or whitespace thumbnail gives a null image. Text that is not valid
                // Base64 makes FromBase64String throw FormatException.
                if (string.IsNullOrWhiteSpace(ThumbBase64))
                    return null;

                // Each read decodes again and returns a new BitmapImage, so repeated reads give
                // separate objects.
                var thumbBytes = Convert.FromBase64String(ThumbBase64);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // The MemoryStream is not disposed and stays referenced by StreamSource, so the
                // image can still read from it after EndInit.
                image.StreamSource = new MemoryStream(thumbBytes);
                image.EndInit();
                return image;
            }
        }
    }

}
