// Stand-in for Telerik UI for WPF, which no registry serves here: RadGridView and its columns and event arguments, as a WPF DataGrid showing one DataGrid column per grid column.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>Arguments of RadGridView.SelectionChanged; the handlers read the grid's selection itself.</summary>
    public class SelectionChangeEventArgs : RadRoutedEventArgs
    {
        public SelectionChangeEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
    }

    /// <summary>The grid's current cell: its row item.</summary>
    public class GridViewCellInfo
    {
        public GridViewCellInfo(object? item) => Item = item;

        public object? Item { get; }
    }

    /// <summary>A grid column showing its CellTemplate, whose own controls edit the row. Not a visual: the grid shows it as a DataGrid column.</summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(GridViewColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
            nameof(CellTemplate), typeof(DataTemplate), typeof(GridViewColumn), new PropertyMetadata(null));

        public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate? CellTemplate { get => (DataTemplate?)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        public virtual string UniqueName => string.Empty;

        /// <summary>The DataGrid column that shows this column: the template's cells are not put in edit mode.</summary>
        internal virtual DataGridColumn ToDataGridColumn()
            => new DataGridTemplateColumn { Header = Header, CellTemplate = CellTemplate, IsReadOnly = true };
    }

    /// <summary>A column showing the member named by DataMemberBinding as text, edited in a text box; its UniqueName is that member's path.</summary>
    public class GridViewDataColumn : GridViewColumn
    {
        public Binding? DataMemberBinding { get; set; }

        public override string UniqueName => DataMemberBinding?.Path?.Path ?? string.Empty;

        internal override DataGridColumn ToDataGridColumn()
            => CellTemplate != null || DataMemberBinding == null
                ? base.ToDataGridColumn()
                : new DataGridTextColumn { Header = Header, Binding = DataMemberBinding };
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
    /// A DataGrid showing one column per GridViewColumn (in Columns, made when the grid is initialized), with single-row selection
    /// unless SelectionMode says Extended, and no new-item row. A text cell can be edited unless its
    /// member is read-only; committing it raises CellValidating, and an invalid value keeps the cell
    /// in edit mode with the error message as tooltip. It raises SelectionChanged (with
    /// SelectionChangeEventArgs), DataLoaded once after its data changes, and PropertyChanged for
    /// its selection, current item and items source.
    /// </summary>
    public class RadGridView : DataGrid, INotifyPropertyChanged
    {
        public static new readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(EventHandler<SelectionChangeEventArgs>), typeof(RadGridView));

        private DataItemCollection? items;
        private bool dataLoadedPending;

        public RadGridView()
        {
            SelectionMode = DataGridSelectionMode.Single;
            CanUserAddRows = false;
        }

        public new GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        /// <summary>Makes the DataGrid columns once XAML has set every column's properties.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            foreach (GridViewColumn column in Columns) base.Columns.Add(column.ToDataGridColumn());
            base.OnInitialized(e);
        }

        /// <summary>The current item, with no particular column.</summary>
        public GridViewCellInfo CurrentCellInfo => new GridViewCellInfo(CurrentItem);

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

        /// <summary>Brings the row at the index into view.</summary>
        public void ScrollIndexIntoView(int index)
        {
            if (index >= 0 && index < base.Items.Count) ScrollIntoView(base.Items[index]);
        }

        /// <summary>A text cell opens for editing only when its row's member can be written.</summary>
        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (e.Column is DataGridTextColumn { Binding: Binding binding })
                e.Cancel |= TypeDescriptor.GetProperties(e.Row.Item).Find(binding.Path.Path, false)?.IsReadOnly != false;
            base.OnBeginningEdit(e);
        }

        /// <summary>Raises CellValidating for a committed text cell; an invalid value cancels the commit.</summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (e.Cancel || e.EditAction != DataGridEditAction.Commit || e.EditingElement is not TextBox editor) return;
            var args = new GridViewCellValidatingEventArgs(new GridViewCell(Columns[base.Columns.IndexOf(e.Column)]), editor.Text);
            CellValidating?.Invoke(this, args);
            e.Cancel = !args.IsValid;
            editor.ToolTip = args.IsValid ? null : args.ErrorMessage;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            CurrentItem = SelectedItem;
            RaiseEvent(new SelectionChangeEventArgs(SelectionChangedEvent));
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
    /// <summary>The cell being validated: its column.</summary>
    public class GridViewCell
    {
        public GridViewCell(GridViewColumn column) => Column = column;

        public GridViewColumn Column { get; }
    }

    /// <summary>Arguments of RadGridView.CellValidating: set IsValid false (and ErrorMessage) to reject NewValue, the text entered.</summary>
    public class GridViewCellValidatingEventArgs : EventArgs
    {
        public GridViewCellValidatingEventArgs(GridViewCell cell, object? newValue)
        {
            Cell = cell;
            NewValue = newValue;
        }

        public GridViewCell Cell { get; }
        public object? NewValue { get; }
        public bool IsValid { get; set; } = true;
        public string? ErrorMessage { get; set; }
    }
}
