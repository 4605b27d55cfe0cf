using System.ComponentModel;

namespace melsaTor
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged with the name of the changed property.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
