using GalaSoft.MvvmLight;

namespace ScreenRecorderLeClient.Views.Tools.DoubleEleven
{
    /// <summary>
    /// View model of the Double Eleven sale page; the locator offers it as DoubleElevenVM, and no
    /// view of this version shows it.
    /// </summary>
    public class DoubleElevenViewModel : ViewModelBase
    {
    }
}
