/*
 * Gives derived services a PropertyChanged event, plus a helper that raises it and defaults the
 * property name to the calling member's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ScreenRecorderLeClient.Classes
{
    public abstract class BaseService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
