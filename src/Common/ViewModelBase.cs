/*
 * Raises PropertyChanged for a named property so that WPF bindings reread it; nothing is raised
 * while no handler is attached.
 */
using System.ComponentModel;

namespace soldavik.Common
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void onPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
