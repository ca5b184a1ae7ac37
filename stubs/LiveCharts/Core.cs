// Stand-in for the LiveCharts package (LiveCharts, LiveCharts.Wpf, LiveCharts.Defaults,
// LiveCharts.Configurations), which no registry serves. It holds the chart data the view models
// build and shows it plainly: each series' title and values, without drawing a chart.
// This file: the data types of the LiveCharts namespace.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>
    /// The values of a series, as Series.Values takes them.
    /// </summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    /// <summary>
    /// The values of one series. The charts follow additions and removals.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>
    /// The series of one chart. The charts follow additions and removals.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
    }

    /// <summary>
    /// One value of a series, as handed to Series.LabelPoint.
    /// </summary>
    public class ChartPoint
    {
        internal ChartPoint(object instance, double x, double y)
        {
            Instance = instance;
            X = x;
            Y = y;
        }

        /// <summary>The value object this point was made from.</summary>
        public object Instance { get; }

        public double X { get; }

        public double Y { get; }

        /// <summary>
        /// The share of this point in the sum of the values at the same position across the
        /// chart's series, from 0 to 1. For a pie of one-value series it is the slice's share.
        /// </summary>
        public double Participation { get; internal set; }
    }
}
