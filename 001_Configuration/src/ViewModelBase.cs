using System.Collections.Generic;
using System.ComponentModel;

namespace Configuration
{
    /// <summary>
    /// Property change notification for view models: dmp sets a field and raises PropertyChanged
    /// when the value changed, dmq raises it for a property computed from others.
    /// </summary>
    internal abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool dmp<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            dmq(propertyName);
            return true;
        }

        protected void dmq(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
