/*
 * Keeps a whole number from 1 to MaxValue behind a text box. _value holds the last number read or
 * set; the buttons and the focus loss first call ReadText to take up whatever was typed, then
 * SetNumber clamps it and rewrites Text. Changing MaxValue clamps the current number again at
 * once.
 */
using System.Windows;
using System.Windows.Controls;

namespace SymeVik.UserControls
{
    /// <summary>
    /// A whole-number box with minus and plus buttons. Text always ends up as a number from 1 to
    /// MaxValue: a value that cannot be read goes back to the last good one.
    /// </summary>
    public partial class NumberPicker : TextBox
    {
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(NumberPicker),
                new PropertyMetadata(int.MaxValue, OnMaxValueChanged));

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Starts at 1, the lowest value SetNumber allows.
        /// </summary>
        private int _value = 1;

        public NumberPicker()
        {
            InitializeComponent();
        }

        private static void OnMaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var picker = (NumberPicker)sender;
            picker.SetNumber(picker._value);
        }

        private void SetNumber(int value)
        {
            // With MaxValue 5, a value of 6 becomes 5 and 0 becomes 1; the lower bound is checked
            // last, so it wins if MaxValue is below 1.
            if (value > MaxValue) value = MaxValue;
            if (value < 1) value = 1;
            _value = value;
            Text = value.ToString();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            ReadText();
            SetNumber(_value + 1);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            ReadText();
            SetNumber(_value - 1);
        }

        private void NumberPicker_LostFocus(object sender, RoutedEventArgs e)
        {
            ReadText();
            // Setting the same number again clamps and rewrites what was typed, so "0" becomes "1"
            // when focus leaves.
            SetNumber(_value);
        }

        private void ReadText()
        {
            int value;
            // Text such as "abc" or an empty box leaves _value as it was, so the next SetNumber
            // restores the last good number; a readable number out of range is kept here and
            // clamped by SetNumber.
            if (int.TryParse(Text, out value))
            {
                _value = value;
            }
        }
    }
}
