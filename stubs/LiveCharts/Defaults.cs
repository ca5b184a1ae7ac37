// Stand-in for the LiveCharts package, which no registry serves (see Core.cs).
// This file: the value type of the LiveCharts.Defaults namespace.
using System.ComponentModel;

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A chart value that reports its changes, so a chart showing it follows them.
    /// </summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double _value;

        public ObservableValue(double value)
        {
            _value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
