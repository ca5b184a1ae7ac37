/*
 * Builds chart data of six random values, each from 10 to 399, labelled as milliseconds. The
 * mapper plots each value at its position in the list and fills and strokes values above 200 with
 * the red danger brush.
 */
using Prism.Mvvm;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using System;
using System.Windows.Media;

namespace SymeVik.ViewModels
{
    public class ItemChartViewModel : BindableBase
    {
        public Func<double, string> Formatter { get; set; }
        public ChartValues<ObservableValue> Values { get; set; }
        public Brush DangerBrush { get; set; }
        public CartesianMapper<ObservableValue> Mapper { get; set; }

        public ItemChartViewModel()
        {
            Random r = new Random();
            Values = new ChartValues<ObservableValue> {
                new ObservableValue(r.Next(10, 400)),
                new ObservableValue(r.Next(10, 400)),
                new ObservableValue(r.Next(10, 400)),
                new ObservableValue(r.Next(10, 400)),
                new ObservableValue(r.Next(10, 400)),
                new ObservableValue(r.Next(10, 400))
            };

            // X is the list index, so the six values land at 0 to 5. Values of 200 or less get a
            // null brush.
            Mapper = Mappers.Xy<ObservableValue>()
                .X((item, index) => index)
                .Y(item => item.Value)
                .Fill(item => (item.Value > 200 ? DangerBrush : null))
                .Stroke(item => (item.Value > 200 ? DangerBrush : null));

            Formatter = x => x + " ms";
            // The mapper lambdas read DangerBrush each time the chart calls them, so setting it
            // after building the mapper still takes effect.
            DangerBrush = new SolidColorBrush(Color.FromRgb(238, 83, 80));
        }
    }
}
