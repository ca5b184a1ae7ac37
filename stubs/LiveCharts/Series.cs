// Stand-in for the LiveCharts package, which no registry serves (see Core.cs).
// This file: the series of the LiveCharts.Wpf namespace. A series is a FrameworkElement so that
// bindings on a series written in XAML get the chart's DataContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Configurations;
using LiveCharts.Defaults;

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Series), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values), typeof(IChartValues), typeof(Series), new PropertyMetadata(null, OnValuesChanged));

        public static readonly DependencyProperty DataLabelsProperty = DependencyProperty.Register(
            nameof(DataLabels), typeof(bool), typeof(Series), new PropertyMetadata(false, OnChanged));

        public static readonly DependencyProperty LabelPointProperty = DependencyProperty.Register(
            nameof(LabelPoint), typeof(Func<ChartPoint, string>), typeof(Series), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register(
            nameof(Configuration), typeof(object), typeof(Series), new PropertyMetadata(null, OnChanged));

        private readonly List<INotifyPropertyChanged> _watchedItems = new List<INotifyPropertyChanged>();

        /// <summary>Shown before the series' values.</summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The values: numbers, ObservableValue, or any type the Configuration maps.
        /// </summary>
        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// Whether the values carry labels. The plain display shows every value as text, so it
        /// shows them either way.
        /// </summary>
        public bool DataLabels
        {
            get { return (bool)GetValue(DataLabelsProperty); }
            set { SetValue(DataLabelsProperty, value); }
        }

        /// <summary>The text shown for each value; without it the chart formats the value.</summary>
        public Func<ChartPoint, string> LabelPoint
        {
            get { return (Func<ChartPoint, string>)GetValue(LabelPointProperty); }
            set { SetValue(LabelPointProperty, value); }
        }

        /// <summary>A mapper from Mappers.Xy, for values that are not plain numbers.</summary>
        public object Configuration
        {
            get { return GetValue(ConfigurationProperty); }
            set { SetValue(ConfigurationProperty, value); }
        }

        /// <summary>Raised when anything the chart shows of this series changes.</summary>
        internal event EventHandler Changed;

        /// <summary>
        /// The points of the series, with the brushes the mapper gives each of them.
        /// </summary>
        internal List<MappedPoint> GetPoints()
        {
            var points = new List<MappedPoint>();
            var values = Values;
            if (values == null)
                return points;

            var mapper = Configuration as IPointMapper;
            if (Configuration != null && mapper == null)
                throw new InvalidOperationException("Series.Configuration must be a mapper made by Mappers.");

            for (int i = 0; i < values.Count; i++)
            {
                var item = values[i];
                double x, y;
                Brush fill = null, stroke = null;
                if (mapper != null)
                {
                    mapper.Map(item, i, out x, out y, out fill, out stroke);
                }
                else if (item is ObservableValue observable)
                {
                    x = i;
                    y = observable.Value;
                }
                else if (item is IConvertible)
                {
                    x = i;
                    y = Convert.ToDouble(item, CultureInfo.InvariantCulture);
                }
                else
                {
                    throw new InvalidOperationException("Values of type " + item?.GetType().Name + " need a mapper in Series.Configuration.");
                }
                points.Add(new MappedPoint(new ChartPoint(item, x, y), fill, stroke));
            }
            return points;
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Series)d).RaiseChanged();
        }

        private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)d;
            if (e.OldValue is IChartValues oldValues)
                oldValues.CollectionChanged -= series.Values_CollectionChanged;
            if (e.NewValue is IChartValues newValues)
                newValues.CollectionChanged += series.Values_CollectionChanged;
            series.WatchItems();
            series.RaiseChanged();
        }

        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WatchItems();
            RaiseChanged();
        }

        /// <summary>
        /// Follows the values that report their own changes, such as ObservableValue.
        /// </summary>
        private void WatchItems()
        {
            foreach (var item in _watchedItems)
                item.PropertyChanged -= Item_PropertyChanged;
            _watchedItems.Clear();

            var values = Values;
            if (values == null)
                return;
            foreach (var item in values)
            {
                if (item is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += Item_PropertyChanged;
                    _watchedItems.Add(notifying);
                }
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    internal sealed class MappedPoint
    {
        public MappedPoint(ChartPoint point, Brush fill, Brush stroke)
        {
            Point = point;
            Fill = fill;
            Stroke = stroke;
        }

        public ChartPoint Point { get; }
        public Brush Fill { get; }
        public Brush Stroke { get; }
    }

    public class ColumnSeries : Series
    {
    }

    public class LineSeries : Series
    {
    }

    public class PieSeries : Series
    {
    }
}
