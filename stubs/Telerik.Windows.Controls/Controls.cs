// Stand-in for Telerik UI for WPF, which no registry serves here: the basic Rad* controls the program uses, each a thin subclass of the nearest WPF control, shown by that control's own template.
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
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

    /// <summary>
    /// A button that opens its DropDownContent in a popup below it when clicked. The popup takes the
    /// button's DataContext and closes when IsOpen is set false or the user clicks elsewhere.
    /// </summary>
    public class RadDropDownButton : Button
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(RadDropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            nameof(DropDownContent), typeof(object), typeof(RadDropDownButton),
            new PropertyMetadata(null, (d, e) => ((RadDropDownButton)d).popup.Child = e.NewValue as UIElement));

        private readonly Popup popup;

        public RadDropDownButton()
        {
            popup = new Popup { PlacementTarget = this, StaysOpen = false };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsOpen)) { Source = this, Mode = BindingMode.TwoWay });
            popup.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = this });
        }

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

    /// <summary>Arguments of RadNumericUpDown.ValueChanged; the handlers read nothing from them.</summary>
    public class RadRangeBaseValueChangedEventArgs : RadRoutedEventArgs
    {
        public RadRangeBaseValueChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    /// <summary>
    /// A numeric entry box: a TextBox showing Value, which takes the number typed when Enter is
    /// pressed or focus leaves (text that is not a number puts the old value back). ValueChanged is
    /// raised whenever Value changes.
    /// </summary>
    public class RadNumericUpDown : TextBox
    {
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(EventHandler<RadRangeBaseValueChangedEventArgs>), typeof(RadNumericUpDown));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
            {
                var box = (RadNumericUpDown)d;
                box.Text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
                box.RaiseEvent(new RadRangeBaseValueChangedEventArgs(ValueChangedEvent, d));
            }));

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Enter) TakeText();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            TakeText();
        }

        /// <summary>Sets Value from the text when it is a number, and shows Value again.</summary>
        private void TakeText()
        {
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number)) Value = number;
            Text = Convert.ToString(Value, CultureInfo.CurrentCulture);
        }
    }
}
