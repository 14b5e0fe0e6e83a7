using GalaSoft.MvvmLight;

namespace ScreenRecorderLeClient.ViewModels
{
    /// <summary>
    /// One choice of the record mode, audio mode and format lists.
    /// </summary>
    public class ItemViewModel : ViewModelBase
    {
        private bool visible = true;

        public int Option { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Resource path of the choice's SVG icon.
        /// </summary>
        public string DisplayIconStr { get; set; }

        /// <summary>
        /// False hides the choice from its list (MP3 outside audio-only mode).
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                RaisePropertyChanged(() => Visible);
            }
        }
    }
}
