using System.ComponentModel;

namespace Secure.Auth.Suite.Windows.Infrastructure
{
    /// <summary>
    /// Base of the view models and display models; raises PropertyChanged for bindings.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
