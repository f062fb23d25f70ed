// Stand-in for the maker's support library (RenvarelLib): an ObservableCollection whose changes take a lock.
using System.Collections.ObjectModel;

namespace RenvarelLib.Threading
{
    public class SynchronizedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object _Lock = new object();

        protected override void InsertItem(int index, T item) { lock (_Lock) base.InsertItem(index, item); }

        protected override void RemoveItem(int index) { lock (_Lock) base.RemoveItem(index); }

        protected override void SetItem(int index, T item) { lock (_Lock) base.SetItem(index, item); }

        protected override void MoveItem(int oldIndex, int newIndex) { lock (_Lock) base.MoveItem(oldIndex, newIndex); }

        protected override void ClearItems() { lock (_Lock) base.ClearItems(); }
    }
}
