using System.ComponentModel;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings of their views.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
