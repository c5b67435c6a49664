/*
 * Forwards the PropertyChanged of each item to one collection-level event. Every path that puts an
 * item in (the constructor, InsertItem, SetItem) attaches the shared handler. Every path that
 * takes one out (SetItem, RemoveItem, ClearItems) detaches it first, so removed items stop
 * reporting and are not held by the collection through their event. Items that are not
 * INotifyPropertyChanged, null included, are stored but never observed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DCRegen.Controls
{
    /// <summary>
    /// An ObservableCollection that also tells when a property of one of its items changes:
    /// ItemPropertyChanged is raised with the item as sender.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public event PropertyChangedEventHandler ItemPropertyChanged;

        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items)
            : base(items)
        {
            // base(items) copies the items without going through InsertItem, so they are
            // subscribed here.
            foreach (T item in this)
            {
                Subscribe(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Subscribe(item);
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is read before base.SetItem overwrites the slot; without this the
            // replaced item would keep raising ItemPropertyChanged.
            Unsubscribe(this[index]);
            base.SetItem(index, item);
            Subscribe(item);
        }

        protected override void RemoveItem(int index)
        {
            Unsubscribe(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // The base clear reports no removed items, so each one is unsubscribed before the list
            // empties.
            foreach (T item in this)
            {
                Unsubscribe(item);
            }

            base.ClearItems();
        }

        private void Subscribe(T item)
        {
            if (item is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Unsubscribe(T item)
        {
            if (item is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
