using System.ComponentModel;

namespace Ralleza.Windows.ViewModels
{
    /// <summary>
    /// Base of the view models that raise PropertyChanged by name.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
