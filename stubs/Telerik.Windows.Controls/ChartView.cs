// Stand-in for Telerik UI for WPF, which no registry serves here: RadCartesianChart with its axes and line series, holding their settings and data bindings but drawing nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A cartesian chart: a horizontal and a vertical axis plus the series written as its content.
    /// Axes and series are its logical children, so they inherit its DataContext.
    /// </summary>
    [ContentProperty(nameof(Series))]
    public class RadCartesianChart : Control
    {
        public static readonly DependencyProperty HorizontalAxisProperty = DependencyProperty.Register(
            nameof(HorizontalAxis), typeof(CartesianAxis), typeof(RadCartesianChart),
            new PropertyMetadata(null, OnAxisChanged));
        public static readonly DependencyProperty VerticalAxisProperty = DependencyProperty.Register(
            nameof(VerticalAxis), typeof(CartesianAxis), typeof(RadCartesianChart),
            new PropertyMetadata(null, OnAxisChanged));

        private readonly List<object> logicalChildren = new List<object>();
        private readonly List<CartesianSeries> attachedSeries = new List<CartesianSeries>();

        public RadCartesianChart()
        {
            Series = new PresenterCollection<CartesianSeries>();
            Series.CollectionChanged += OnSeriesChanged;
        }

        public CartesianAxis? HorizontalAxis { get => (CartesianAxis?)GetValue(HorizontalAxisProperty); set => SetValue(HorizontalAxisProperty, value); }
        public CartesianAxis? VerticalAxis { get => (CartesianAxis?)GetValue(VerticalAxisProperty); set => SetValue(VerticalAxisProperty, value); }
        public PresenterCollection<CartesianSeries> Series { get; }

        protected override IEnumerator LogicalChildren => logicalChildren.GetEnumerator();

        internal void Adopt(object? oldChild, object? newChild)
        {
            if (oldChild != null && logicalChildren.Remove(oldChild)) RemoveLogicalChild(oldChild);
            if (newChild is FrameworkElement element && element.Parent == null)
            {
                logicalChildren.Add(newChild);
                AddLogicalChild(newChild);
            }
        }

        private static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((RadCartesianChart)d).Adopt(e.OldValue, e.NewValue);

        private void OnSeriesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (CartesianSeries series in attachedSeries)
            {
                Adopt(series, null);
                Adopt(series.VerticalAxis, null);
                series.Chart = null;
            }
            attachedSeries.Clear();
            foreach (CartesianSeries series in Series)
            {
                Adopt(null, series);
                series.Chart = this; // adopts the series' own vertical axis
                attachedSeries.Add(series);
            }
        }
    }
}

namespace Telerik.Windows.Controls.ChartView
{
    public class PresenterCollection<T> : ObservableCollection<T> { }

    public enum AxisHorizontalLocation { Left, Right }

    /// <summary>Common base of the chart's axes.</summary>
    public abstract class CartesianAxis : Control
    {
        public static readonly DependencyProperty HorizontalLocationProperty = DependencyProperty.Register(
            nameof(HorizontalLocation), typeof(AxisHorizontalLocation), typeof(CartesianAxis), new PropertyMetadata(AxisHorizontalLocation.Left));

        public AxisHorizontalLocation HorizontalLocation { get => (AxisHorizontalLocation)GetValue(HorizontalLocationProperty); set => SetValue(HorizontalLocationProperty, value); }
    }

    /// <summary>A numeric axis.</summary>
    public class LinearAxis : CartesianAxis { }

    /// <summary>An axis of categories, in the order the data gives them.</summary>
    public class CategoricalAxis : CartesianAxis { }

    /// <summary>Reads a data point's value from the item property of the given name (in XAML, just the name).</summary>
    [TypeConverter(typeof(PropertyNameDataPointBindingConverter))]
    public class PropertyNameDataPointBinding
    {
        public PropertyNameDataPointBinding() { }
        public PropertyNameDataPointBinding(string propertyName) => PropertyName = propertyName;

        public string? PropertyName { get; set; }
    }

    public class PropertyNameDataPointBindingConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
            => value is string name ? new PropertyNameDataPointBinding(name) : base.ConvertFrom(context, culture, value);
    }

    /// <summary>Common base of the chart's series: items, stroke and an optional vertical axis of its own.</summary>
    public abstract class CartesianSeries : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CartesianSeries), new PropertyMetadata(null));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(CartesianSeries), new PropertyMetadata(null));
        public static readonly DependencyProperty VerticalAxisProperty = DependencyProperty.Register(
            nameof(VerticalAxis), typeof(CartesianAxis), typeof(CartesianSeries), new PropertyMetadata(null, OnOwnAxisChanged));

        private CartesianAxis? ownVerticalAxis;

        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Brush? Stroke { get => (Brush?)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public CartesianAxis? VerticalAxis { get => (CartesianAxis?)GetValue(VerticalAxisProperty); set => SetValue(VerticalAxisProperty, value); }

        internal RadCartesianChart? Chart
        {
            get => chart;
            set
            {
                if (ReferenceEquals(chart, value)) return;
                chart = value;
                chart?.Adopt(null, ownVerticalAxis);
            }
        }
        private RadCartesianChart? chart;

        private static void OnOwnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (CartesianSeries)d;
            series.ownVerticalAxis = (CartesianAxis?)e.NewValue;
            series.chart?.Adopt(e.OldValue, e.NewValue);
        }
    }

    /// <summary>A line over categories: CategoryBinding gives the category, ValueBinding the value.</summary>
    public class LineSeries : CartesianSeries
    {
        public PropertyNameDataPointBinding? CategoryBinding { get; set; }
        public PropertyNameDataPointBinding? ValueBinding { get; set; }
    }

    /// <summary>A line through (x, y) points read with XValueBinding and YValueBinding.</summary>
    public class ScatterLineSeries : CartesianSeries
    {
        public PropertyNameDataPointBinding? XValueBinding { get; set; }
        public PropertyNameDataPointBinding? YValueBinding { get; set; }
    }
}
