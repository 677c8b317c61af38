using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Configuration
{
    /// <summary>
    /// The rows of the blocked-address grid. dfy replaces every row at once.
    /// </summary>
    internal sealed class BlockedAddressList : ObservableCollection<TimeoutWatcher>
    {
        public void dfy(IEnumerable<TimeoutWatcher> items)
        {
            Items.Clear();
            foreach (TimeoutWatcher item in items)
                Items.Add(item);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
