// Stand-in for Telerik UI for WPF, which no registry serves here: RadGridView and its columns and event arguments, as a selector over its items with no rendering of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>Items added to and removed from a RadGridView selection.</summary>
    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(RoutedEvent routedEvent, IList<object> addedItems, IList<object> removedItems)
            : base(routedEvent)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    /// <summary>The grid's current cell: the row item and the column.</summary>
    public class GridViewCellInfo
    {
        public GridViewCellInfo(object? item, GridViewColumn? column)
        {
            Item = item;
            Column = column;
        }

        public object? Item { get; }
        public GridViewColumn? Column { get; }
    }

    /// <summary>A grid column: header, cell template and a unique name. Not a visual.</summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(GridViewColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
            nameof(CellTemplate), typeof(DataTemplate), typeof(GridViewColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty UniqueNameProperty = DependencyProperty.Register(
            nameof(UniqueName), typeof(string), typeof(GridViewColumn), new PropertyMetadata(string.Empty));

        public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate? CellTemplate { get => (DataTemplate?)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        public virtual string UniqueName { get => (string)GetValue(UniqueNameProperty); set => SetValue(UniqueNameProperty, value); }
    }

    /// <summary>A column showing the member named by DataMemberBinding; its UniqueName defaults to that member's path.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        public Binding? DataMemberBinding { get; set; }

        public override string UniqueName
        {
            get
            {
                string name = base.UniqueName;
                return string.IsNullOrEmpty(name) ? DataMemberBinding?.Path?.Path ?? string.Empty : name;
            }
            set => base.UniqueName = value;
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn> { }

    /// <summary>The grid's item view; unlike ItemCollection its CollectionChanged is public.</summary>
    public class DataItemCollection : IList, INotifyCollectionChanged
    {
        private readonly ItemCollection inner;

        internal DataItemCollection(ItemCollection inner) => this.inner = inner;

        public event NotifyCollectionChangedEventHandler? CollectionChanged
        {
            add => ((INotifyCollectionChanged)inner).CollectionChanged += value;
            remove => ((INotifyCollectionChanged)inner).CollectionChanged -= value;
        }

        public int Count => inner.Count;
        public object? this[int index] { get => inner[index]; set => ((IList)inner)[index] = value; }
        public bool IsReadOnly => ((IList)inner).IsReadOnly;
        public bool IsFixedSize => ((IList)inner).IsFixedSize;
        public object SyncRoot => ((ICollection)inner).SyncRoot;
        public bool IsSynchronized => ((ICollection)inner).IsSynchronized;

        public void Refresh() => inner.Refresh();
        public int Add(object? value) => inner.Add(value);
        public void Clear() => inner.Clear();
        public bool Contains(object? value) => inner.Contains(value);
        public int IndexOf(object? value) => inner.IndexOf(value);
        public void Insert(int index, object? value) => inner.Insert(index, value);
        public void Remove(object? value) => inner.Remove(value);
        public void RemoveAt(int index) => inner.RemoveAt(index);
        public void CopyTo(Array array, int index) => inner.CopyTo(array, index);
        public IEnumerator GetEnumerator() => ((IEnumerable)inner).GetEnumerator();
    }

    /// <summary>
    /// A data grid reduced to its data side: items, selection, current item and column definitions.
    /// It raises SelectionChanged (with SelectionChangeEventArgs), DataLoaded once after its data
    /// changes, and PropertyChanged for its selection, current item and items source.
    /// </summary>
    public class RadGridView : MultiSelector, INotifyPropertyChanged
    {
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            nameof(AutoGenerateColumns), typeof(bool), typeof(RadGridView), new PropertyMetadata(true));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            nameof(SelectionMode), typeof(SelectionMode), typeof(RadGridView),
            new PropertyMetadata(SelectionMode.Single, (d, e) => ((RadGridView)d).CanSelectMultipleItems = (SelectionMode)e.NewValue != SelectionMode.Single));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            nameof(CurrentItem), typeof(object), typeof(RadGridView), new PropertyMetadata(null));
        public static new readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(EventHandler<SelectionChangeEventArgs>), typeof(RadGridView));

        private DataItemCollection? items;
        private bool dataLoadedPending;

        public RadGridView()
        {
            Columns = new GridViewColumnCollection();
        }

        public GridViewColumnCollection Columns { get; }

        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object? CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        /// <summary>The current item, with no particular column.</summary>
        public GridViewCellInfo CurrentCellInfo => new GridViewCellInfo(CurrentItem, null);

        /// <summary>The grid's items, with a public CollectionChanged.</summary>
        public new DataItemCollection Items => items ??= new DataItemCollection(base.Items);

        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        public event EventHandler<EventArgs>? DataLoaded;
        public event EventHandler<GridViewCellValidatingEventArgs>? CellValidating;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Brings the row at the index into view (nothing to scroll in the stand-in).</summary>
        public void ScrollIndexIntoView(int index) { }

        /// <summary>Brings the row of the item into view (nothing to scroll in the stand-in).</summary>
        public void ScrollIntoView(object item) { }

        /// <summary>Raises CellValidating; editors (none in the stand-in) would call this.</summary>
        protected virtual void OnCellValidating(GridViewCellValidatingEventArgs e) => CellValidating?.Invoke(this, e);

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            CurrentItem = SelectedItem;
            var added = new List<object>();
            var removed = new List<object>();
            foreach (object item in e.AddedItems) added.Add(item);
            foreach (object item in e.RemovedItems) removed.Add(item);
            RaiseEvent(new SelectionChangeEventArgs(SelectionChangedEvent, added, removed));
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ScheduleDataLoaded();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ScheduleDataLoaded();
        }

        /// <summary>Raises DataLoaded once, after the current burst of data changes.</summary>
        private void ScheduleDataLoaded()
        {
            if (dataLoadedPending) return;
            dataLoadedPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                dataLoadedPending = false;
                DataLoaded?.Invoke(this, EventArgs.Empty);
            }));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedItemProperty || e.Property == CurrentItemProperty || e.Property == ItemsSourceProperty)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.Property.Name));
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A cell being edited: its column and row item.</summary>
    public class GridViewCell
    {
        public GridViewCell(GridViewColumn column, object? dataItem)
        {
            Column = column;
            DataItem = dataItem;
        }

        public GridViewColumn Column { get; }
        public object? DataItem { get; }
    }

    /// <summary>Arguments of RadGridView.CellValidating: set IsValid false (and ErrorMessage) to reject NewValue.</summary>
    public class GridViewCellValidatingEventArgs : EventArgs
    {
        public GridViewCellValidatingEventArgs(GridViewCell cell, object? oldValue, object? newValue)
        {
            Cell = cell;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public GridViewCell Cell { get; }
        public object? OldValue { get; }
        public object? NewValue { get; set; }
        public bool IsValid { get; set; } = true;
        public string? ErrorMessage { get; set; }
    }
}
