using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SymeVik.UserControls
{
    /// <summary>
    /// Edits a date and time: the day in a date picker and the time of day in a text box
    /// (short time format of the current culture). Value is null while no day is picked.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Set while the parts are filled from Value, so their change events do not write back.
        /// </summary>
        private bool _updating;

        public TimePicker()
        {
            InitializeComponent();
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TimePicker)sender).ShowValue();
        }

        private void ShowValue()
        {
            _updating = true;
            try
            {
                datePicker.SelectedDate = Value?.Date;
                timeTextBox.Text = Value.HasValue ? Value.Value.ToString("t", CultureInfo.CurrentCulture) : "";
            }
            finally
            {
                _updating = false;
            }
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updating) return;
            UpdateValue();
        }

        private void TimeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateValue();
        }

        /// <summary>
        /// Joins the picked day with the typed time. A time that cannot be read keeps the time of
        /// the previous Value.
        /// </summary>
        private void UpdateValue()
        {
            if (!datePicker.SelectedDate.HasValue)
            {
                Value = null;
                return;
            }

            var time = Value.HasValue ? Value.Value.TimeOfDay : TimeSpan.Zero;
            DateTime typed;
            if (DateTime.TryParse(timeTextBox.Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out typed))
            {
                time = typed.TimeOfDay;
            }

            Value = datePicker.SelectedDate.Value.Date + time;
            // Shows the value as read, so an unreadable time is replaced by the one kept.
            ShowValue();
        }
    }
}
