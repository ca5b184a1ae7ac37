/*
 * Shows a value as a button whose click opens a keypad popup for entering a money amount, a
 * percent or a plain number. Digits typed by keypad button or keyboard shift into MemoryNumber
 * from the right as hundredths, and tbInput shows that number truncated to two decimals. OK or
 * Enter turns a percent into an amount of InputMaxValue and caps the result at InputMaxValue. The
 * result goes to InputText, whose change callback copies it into Content, and InputComplated is
 * raised. Cancel restores the value captured in oldValue when the popup opened, and InputType
 * picks the tbInput prefix or suffix and whether the type toggle button is shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Model;
using InputType = SymeVik.Model.InputType;

namespace SymeVik.UserControls
{
    /// <summary>
    /// NumberTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class NumberTextBox : Button
    {
        /// <summary>
        /// Holds the committed value as text; defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty InputTextProperty =
            DependencyProperty.Register("InputText", typeof(string), typeof(NumberTextBox),
                new PropertyMetadata("", OnInputTextChanged));

        /// <summary>
        /// Mirrors every new InputText into the button's Content so the shown value follows the
        /// property.
        /// </summary>
        private static void OnInputTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var tb = (NumberTextBox)sender;
                tb.Content = (string)args.NewValue;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Defaults to Money. The change callback does not run for the default value, which is why
        /// Button_Loaded sets the Money decorations itself.
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.Register("InputType", typeof(InputType), typeof(NumberTextBox),
                new PropertyMetadata(InputType.Money, OnInputTypeChanged));

        /// <summary>
        /// Keeps the toggle button, isFloat and tbInput's prefix or suffix in line with the new
        /// type: Money puts the currency symbol in front, Percent puts '%' behind, and Number shows
        /// neither and hides the toggle. Re-assigning InputType to the value it already holds does
        /// not re-enter this callback.
        /// </summary>
        private static void OnInputTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var tb = (NumberTextBox)sender;
                tb.InputType = (InputType)args.NewValue;
                if (tb.InputType == InputType.Money)
                {
                    tb.CanSwitchInputType = true;
                    tb.isFloat = true;
                    tb.btnType.Content = App.CurrencySymbol;
                    tb.InputType = InputType.Money;
                    tb.tbInput.FrontText = App.CurrencySymbol;
                    tb.tbInput.BehindText = null;
                }
                else if (tb.InputType == InputType.Percent)
                {
                    tb.CanSwitchInputType = true;
                    tb.isFloat = false;
                    tb.btnType.Content = "%";
                    tb.InputType = InputType.Percent;
                    tb.tbInput.FrontText = null;
                    tb.tbInput.BehindText = "%";
                }
                else
                {
                    tb.CanSwitchInputType = false;
                    tb.InputType = InputType.Number;
                    tb.tbInput.FrontText = null;
                    tb.tbInput.BehindText = null;
                }
            }
            catch
            {
            }
        }

        public InputType InputType
        {
            get => (InputType)GetValue(InputTypeProperty);
            set => SetValue(InputTypeProperty, value);
        }

        /// <summary>
        /// Defaults to true and decides whether btnType is visible.
        /// </summary>
        public static readonly DependencyProperty CanSwitchInputTypeProperty =
            DependencyProperty.Register("CanSwitchInputType", typeof(bool), typeof(NumberTextBox),
                new PropertyMetadata(true, OnCanSwitchInputTypeChanged));

        private static void OnCanSwitchInputTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var tb = (NumberTextBox)sender;
                tb.CanSwitchInputType = (bool)args.NewValue;
                if (tb.CanSwitchInputType)
                {
                    tb.btnType.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed, so the toggle button still takes up its layout
                    // space.
                    tb.btnType.Visibility = Visibility.Hidden;
                }
            }
            catch
            {
            }
        }

        public bool CanSwitchInputType
        {
            get => (Boolean)GetValue(CanSwitchInputTypeProperty);
            set => SetValue(CanSwitchInputTypeProperty, value);
        }

        public string InputText
        {
            get => (String)GetValue(InputTextProperty);
            set => SetValue(InputTextProperty, value);
        }

        /// <summary>
        /// Upper bound for any committed value and the base that a percent entry is taken of;
        /// defaults to 100.
        /// </summary>
        public static readonly DependencyProperty InputMaxValueProperty =
            DependencyProperty.Register("InputMaxValue", typeof(double), typeof(NumberTextBox),
            new PropertyMetadata(100.0, OnInputMaxValueChanged));

        private static void OnInputMaxValueChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var tb = (NumberTextBox)sender;
                double.TryParse((string)args.NewValue, out double a);
                tb.InputMaxValue = a;
            }
            catch
            {

            }
        }

        public double InputMaxValue
        {
            get => (Double)GetValue(InputMaxValueProperty);
            set => SetValue(InputMaxValueProperty, value);
        }

        public static readonly RoutedEvent InputComplatedEvent = EventManager.RegisterRoutedEvent(
            "InputComplated", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(NumberTextBox));

        public event RoutedEventHandler InputComplated
        {
            add { AddHandler(InputComplatedEvent, value); }
            remove { RemoveHandler(InputComplatedEvent, value); }
        }

        public static readonly RoutedEvent InputCanceledEvent = EventManager.RegisterRoutedEvent(
           "InputCanceled", RoutingStrategy.Bubble,
           typeof(RoutedEventHandler), typeof(NumberTextBox));

        public event RoutedEventHandler InputCanceled
        {
            add { AddHandler(InputCanceledEvent, value); }
            remove { RemoveHandler(InputCanceledEvent, value); }
        }

        public static readonly RoutedEvent EditPopupClosedEvent = EventManager.RegisterRoutedEvent(
           "EditPopupClosed", RoutingStrategy.Bubble,
           typeof(RoutedEventHandler), typeof(NumberTextBox));

        public event RoutedEventHandler EditPopupClosed
        {
            add { AddHandler(EditPopupClosedEvent, value); }
            remove { RemoveHandler(EditPopupClosedEvent, value); }
        }

        /// <summary>
        /// Parsed from InputText with the current culture when the popup opens, and 0 if that
        /// fails. Cancel and Escape fall back to it.
        /// </summary>
        public double oldValue = 0;

        public NumberTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The number being typed in the popup. Each digit multiplies it by 10 and adds the digit
        /// as hundredths, so typing 1, 2, 5 gives 0.01, then 0.12, then 1.25.
        /// </summary>
        public double MemoryNumber;
        /// <summary>
        /// Tracks which type btnType_Click switches to: true for Money, false for Percent.
        /// </summary>
        public bool isFloat = true;

        /// <summary>
        /// Each opening starts a fresh entry at 0 rather than editing the current value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EditPopup.IsOpen = true;
            double.TryParse(InputText, out oldValue);
            MemoryNumber = 0;
            tbInput.Text = "0.00";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Restores through double.ToString, so an InputText of "12.50" comes back as "12.5",
            // and an unparsable one as "0".
            InputText = oldValue.ToString();
            EditPopup.IsOpen = false;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(InputCanceledEvent);
            RaiseEvent(newEventArgs);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (InputType == InputType.Percent)
            {
                // Reads the entry as a percent of InputMaxValue: with a maximum of 80 and 25.00
                // entered, MemoryNumber becomes 20. InputType then switches to Money, so the value
                // is committed as an amount.
                MemoryNumber = InputMaxValue * MemoryNumber / 100;
                InputType = InputType.Money;
            }
            // The cap applies after the conversion, so a percent entry above 100 is reduced to
            // InputMaxValue.
            if (MemoryNumber > InputMaxValue)
            {
                MemoryNumber = InputMaxValue;
            }
            if (InputType == InputType.Money)
            {
                InputText = MemoryNumber.ToString("F2");
            }
            else
            {
                // Only Number reaches here, because Percent was switched to Money above. "0.##"
                // drops trailing zeros, so 3.50 becomes "3.5".
                InputText = MemoryNumber.ToString("0.##");
            }
            EditPopup.IsOpen = false;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(InputComplatedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Sets the tbInput decorations for the current type, covering the default Money value that
        /// never reaches OnInputTypeChanged.
        /// </summary>
        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            if (InputType == InputType.Money)
            {
                tbInput.FrontText = App.CurrencySymbol;
                tbInput.BehindText = null;
            }
            else if (InputType == InputType.Percent)
            {
                tbInput.FrontText = null;
                tbInput.BehindText = "%";
            }
            else
            {
                tbInput.FrontText = null;
                tbInput.BehindText = null;
            }
        }

        private void EditPopup_Opened(object sender, EventArgs e)
        {
            Window parentWindow = Window.GetWindow(mainButton);
            // Uses mainButton's top-left point in window coordinates as the popup offsets, adding
            // the button's height plus 2 vertically. The border is then made focusable and given
            // keyboard focus so key presses are delivered inside the popup.
            var point = mainButton.TransformToAncestor(parentWindow).Transform(new Point(0, 0));
            EditPopup.HorizontalOffset = point.X;
            EditPopup.VerticalOffset = point.Y + mainButton.ActualHeight + 2;
            EditPopupBorder.Focusable = true;
            Keyboard.Focus(EditPopupBorder);
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null && btn.Content != null)
            {
                // Parses "0.0" followed by the button content with the invariant culture, so a
                // button showing 5 yields 0.05. Content that does not parse yields 0 and acts like
                // pressing 0.
                double.TryParse("0.0" + btn.Content.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
                MemoryNumber = MemoryNumber * 10 + value;
                tbInput.Text = DoubleToString(MemoryNumber, 2);
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            MemoryNumber = 0;
            tbInput.Text = DoubleToString(MemoryNumber, 2);
        }

        private void BackspaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Shifts one digit out: 1.25 becomes 0.125, which is shown truncated as "0.12".
            // Parsing it back with the current culture, which matches the separator DoubleToString
            // writes, removes the dropped digit from MemoryNumber.
            MemoryNumber = Math.Max(0, MemoryNumber / 10);
            tbInput.Text = DoubleToString(MemoryNumber, 2);
            double.TryParse(tbInput.Text, out MemoryNumber);
        }

        private void Button_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys reported as System or ImeProcessed are replaced by the underlying key before
            // matching.
            Key key = e.Key;
            if (key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            if (KeyValidator.IsNumericKey(key))
            {
                // Same digit shift as the keypad buttons. A key accepted by IsNumericKey but not
                // listed below leaves MemoryNumber unchanged and only refreshes the display.
                switch (key)
                {
                    case Key.D1:
                    case Key.NumPad1:
                        MemoryNumber = MemoryNumber * 10 + 0.01;
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        MemoryNumber = MemoryNumber * 10 + 0.02;
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        MemoryNumber = MemoryNumber * 10 + 0.03;
                        break;
                    case Key.D4:
                    case Key.NumPad4:
                        MemoryNumber = MemoryNumber * 10 + 0.04;
                        break;
                    case Key.D5:
                    case Key.NumPad5:
                        MemoryNumber = MemoryNumber * 10 + 0.05;
                        break;
                    case Key.D6:
                    case Key.NumPad6:
                        MemoryNumber = MemoryNumber * 10 + 0.06;
                        break;
                    case Key.D7:
                    case Key.NumPad7:
                        MemoryNumber = MemoryNumber * 10 + 0.07;
                        break;
                    case Key.D8:
                    case Key.NumPad8:
                        MemoryNumber = MemoryNumber * 10 + 0.08;
                        break;
                    case Key.D9:
                    case Key.NumPad9:
                        MemoryNumber = MemoryNumber * 10 + 0.09;
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        MemoryNumber = MemoryNumber * 10;
                        break;
                }
                tbInput.Text = DoubleToString(MemoryNumber, 2);
            }
            else if (KeyValidator.IsDeleteKey(key))
            {
                // Delete clears the entry like the clear button.
                MemoryNumber = 0;
                tbInput.Text = DoubleToString(MemoryNumber, 2);
            }
            else if (KeyValidator.IsBackspaceKey(key))
            {
                // Drops the last digit through the same truncate-and-reparse steps as the
                // on-screen backspace button.
                MemoryNumber = MemoryNumber / 10;
                tbInput.Text = DoubleToString(MemoryNumber, 2);
                double.TryParse(tbInput.Text, out MemoryNumber);
            }
            else if (KeyValidator.IsEnterKey(key))
            {
                // Enter applies the same conversion, cap and formatting as OK, and like OK raises
                // the completion event.
                if (InputType == InputType.Percent)
                {
                    MemoryNumber = InputMaxValue * MemoryNumber / 100;
                    InputType = InputType.Money;
                }
                if (MemoryNumber > InputMaxValue)
                {
                    MemoryNumber = InputMaxValue;
                }
                if (InputType == InputType.Money)
                {
                    InputText = MemoryNumber.ToString("F2");
                }
                else
                {
                    InputText = MemoryNumber.ToString("0.##");
                }
                EditPopup.IsOpen = false;
                RoutedEventArgs newEventArgs = new RoutedEventArgs(InputComplatedEvent);
                RaiseEvent(newEventArgs);
            }
            else if (KeyValidator.IsEscKey(key))
            {
                // Escape closes the popup and only puts oldValue into the display. InputText is
                // not changed during entry, so it stays as it was, and no InputCanceled event is
                // raised.
                tbInput.Text = oldValue.ToString();
                EditPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Rounds to scale + 1 decimals to drop binary residue, then truncates to at most `scale`
        /// decimals and pads a single decimal to two. For example, 0.1 becomes "0.10", 0.129
        /// becomes "0.12", and 5 becomes "5.00". The current culture's decimal separator is used.
        /// </summary>
        private string DoubleToString(double num, int scale)
        {
            string numString = Math.Round(num, scale + 1).ToString();
            int pointIndex = numString.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            int length = numString.Length;
            if (pointIndex != -1)
            {
                // For 1.125: pointIndex is 1, length is 5, and takeCount = min(3, 2) = 2, giving
                // "1.12".
                int takeCount = Math.Min(length - pointIndex - 1, scale);
                string ret = numString.Substring(0, pointIndex + 1 + takeCount);
                if (takeCount == 1)
                {
                    ret += "0";
                }
                return ret;
            }
            // Reached for values with no separator after rounding, such as whole numbers or
            // 0.0004, which rounds to 0 at three decimals and gives "0.00".
            return num.ToString("F2");
        }

        /// <summary>
        /// Flips between Money and Percent and never picks Number. Setting InputType also runs
        /// OnInputTypeChanged, which applies the same settings again.
        /// </summary>
        private void btnType_Click(object sender, RoutedEventArgs e)
        {
            isFloat = !isFloat;
            if (isFloat)
            {
                btnType.Content = App.CurrencySymbol;
                InputType = InputType.Money;
                tbInput.FrontText = App.CurrencySymbol;
                tbInput.BehindText = null;
            }
            else
            {
                btnType.Content = "%";
                InputType = InputType.Percent;
                tbInput.FrontText = null;
                tbInput.BehindText = "%";
            }
        }
    }
}
