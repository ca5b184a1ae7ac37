// Stand-in for the LiveCharts package, which no registry serves (see Core.cs).
// This file: the axes of the LiveCharts.Wpf namespace. An axis is a FrameworkElement so that
// bindings on an axis written in XAML get the chart's DataContext.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// In CartesianChart.AxisX: Title heads the column of series titles, and Labels (else
    /// LabelFormatter, else the number) name the value columns by position.
    /// In CartesianChart.AxisY: Title is shown above the values, and LabelFormatter formats the
    /// values of series without a LabelPoint.
    /// Only the first axis of each collection is shown.
    /// </summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Axis), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
            nameof(Labels), typeof(IList<string>), typeof(Axis), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null, OnChanged));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public IList<string> Labels
        {
            get { return (IList<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        internal event EventHandler Changed;

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).Changed?.Invoke(d, EventArgs.Empty);
        }
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }
}
