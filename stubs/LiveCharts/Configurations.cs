// Stand-in for the LiveCharts package, which no registry serves (see Core.cs).
// This file: the mapper of the LiveCharts.Configurations namespace, which turns a value object
// into a point and its brushes.
using System;
using System.Windows.Media;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }

    internal interface IPointMapper
    {
        void Map(object item, int index, out double x, out double y, out Brush fill, out Brush stroke);
    }

    /// <summary>
    /// Set as a series' Configuration: X and Y of each value, and optional brushes per value
    /// (Fill colours the value's text, Stroke outlines it). Without an X function X is the
    /// value's index.
    /// </summary>
    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, int, double> _x;
        private Func<T, double> _y;
        private Func<T, Brush> _fill;
        private Func<T, Brush> _stroke;

        public CartesianMapper<T> X(Func<T, int, double> predicate)
        {
            _x = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            _y = predicate;
            return this;
        }

        public CartesianMapper<T> Fill(Func<T, Brush> predicate)
        {
            _fill = predicate;
            return this;
        }

        public CartesianMapper<T> Stroke(Func<T, Brush> predicate)
        {
            _stroke = predicate;
            return this;
        }

        void IPointMapper.Map(object item, int index, out double x, out double y, out Brush fill, out Brush stroke)
        {
            if (_y == null)
                throw new InvalidOperationException("The mapper has no Y function.");

            var value = (T)item;
            x = _x != null ? _x(value, index) : index;
            y = _y(value);
            fill = _fill?.Invoke(value);
            stroke = _stroke?.Invoke(value);
        }
    }
}
