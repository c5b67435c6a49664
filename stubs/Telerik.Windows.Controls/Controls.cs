// Stand-in for Telerik UI for WPF, which no registry serves here: the basic Rad* controls the program uses, each a thin subclass of the nearest WPF control with no rendering of its own.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Telerik.Windows
{
    /// <summary>Routed event arguments used by the stand-in's own routed events.</summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs() { }
        public RadRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    /// <summary>Selection change arguments carried by RadSelectionChangedEventHandler.</summary>
    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent routedEvent, IList removedItems, IList addedItems)
            : base(routedEvent, removedItems, addedItems) { }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            if (genericHandler is RadSelectionChangedEventHandler handler) handler(genericTarget, this);
            else base.InvokeEventHandler(genericHandler, genericTarget);
        }
    }

    /// <summary>
    /// A TabControl whose SelectionChanged and PreviewSelectionChanged are routed events of type
    /// RadSelectionChangedEventHandler. PreviewSelectionChanged runs while SelectedItem still holds
    /// the old tab; marking it handled cancels the switch.
    /// </summary>
    public class RadTabControl : TabControl
    {
        public static readonly RoutedEvent PreviewSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "PreviewSelectionChanged", RoutingStrategy.Tunnel, typeof(RadSelectionChangedEventHandler), typeof(RadTabControl));

        public static new readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RadSelectionChangedEventHandler), typeof(RadTabControl));

        private bool adjusting;

        public event RadSelectionChangedEventHandler PreviewSelectionChanged
        {
            add => AddHandler(PreviewSelectionChangedEvent, value);
            remove => RemoveHandler(PreviewSelectionChangedEvent, value);
        }

        public new event RadSelectionChangedEventHandler SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (adjusting) return; // our own undo/redo below: no events, no content update
            if (!ReferenceEquals(e.OriginalSource, this)) { base.OnSelectionChanged(e); return; }

            object? newItem = SelectedItem;
            object? oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;

            SelectQuietly(oldItem);
            var preview = new RadSelectionChangedEventArgs(PreviewSelectionChangedEvent, e.RemovedItems, e.AddedItems);
            RaiseEvent(preview);
            if (preview.Handled) return; // the old tab stays selected

            SelectQuietly(newItem);
            base.OnSelectionChanged(e);
            RaiseEvent(new RadSelectionChangedEventArgs(SelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }

        private void SelectQuietly(object? item)
        {
            adjusting = true;
            try
            {
                if (item == null) SelectedIndex = -1;
                else SelectedItem = item;
            }
            finally { adjusting = false; }
        }
    }

    /// <summary>A TabItem with a separate brush for its header text.</summary>
    public class RadTabItem : TabItem
    {
        public static readonly DependencyProperty HeaderForegroundProperty = DependencyProperty.Register(
            nameof(HeaderForeground), typeof(Brush), typeof(RadTabItem), new PropertyMetadata(null));

        public Brush? HeaderForeground { get => (Brush?)GetValue(HeaderForegroundProperty); set => SetValue(HeaderForegroundProperty, value); }
    }

    public class RadComboBox : ComboBox { }

    public class RadListBox : ListBox { }

    public class RadButton : Button { }

    /// <summary>A button with drop-down content that opens in a popup when clicked.</summary>
    public class RadDropDownButton : Button
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(RadDropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            nameof(DropDownContent), typeof(object), typeof(RadDropDownButton), new PropertyMetadata(null));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object? DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsOpen = !IsOpen;
        }
    }

    /// <summary>A colour chooser reduced to its SelectedColor property and change event.</summary>
    public class RadColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(RadColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((RadColorPicker)d).OnSelectedColorChanged()));

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event EventHandler? SelectedColorChanged;

        protected virtual void OnSelectedColorChanged() => SelectedColorChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Old and new value of a RadNumericUpDown change.</summary>
    public class RadRangeBaseValueChangedEventArgs : RadRoutedEventArgs
    {
        public RadRangeBaseValueChangedEventArgs(RoutedEvent routedEvent, object source, double? oldValue, double? newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double? OldValue { get; }
        public double? NewValue { get; }
    }

    /// <summary>
    /// A numeric entry box reduced to its value, range and format settings and its ValueChanged
    /// event, raised whenever Value changes.
    /// </summary>
    public class RadNumericUpDown : Control
    {
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRangeBaseValueChangedEventArgs>), typeof(RadNumericUpDown));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadNumericUpDown)d).RaiseEvent(new RadRangeBaseValueChangedEventArgs(ValueChangedEvent, d, (double?)e.OldValue, (double?)e.NewValue))));

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }
    }
}
