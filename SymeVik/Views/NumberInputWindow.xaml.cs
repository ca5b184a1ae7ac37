/*
 * Provides a numeric entry dialog driven by on-screen buttons or the keyboard, keeping the entry
 * as invariant-culture text in numberBox. OK or Enter parses that text into Number, sets
 * DialogResult and closes, so callers read Number after ShowDialog returns true.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for NumberInputWindow.xaml
    /// </summary>
    public partial class NumberInputWindow : Window
    {
        /// <summary>
        /// Holds the starting value until Submit overwrites it; text that fails to parse makes it
        /// 0, because TryParse sets its out value to 0 on failure.
        /// </summary>
        public double Number;

        public NumberInputWindow(double n = 0)
        {
            InitializeComponent();
            Number = n;
            // Invariant culture keeps "." as the decimal separator, matching the "." checks in
            // btnNumber_Click and the parsing in Submit.
            numberBox.Text = Number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the pressed button's text while the entry is under 19 characters. A lone "0" is
        /// replaced by a digit but extended by a point, e.g. "0" then "5" gives "5", "0" then "."
        /// gives "0."; a second point is ignored.
        /// </summary>
        private void btnNumber_Click(object sender, RoutedEventArgs e)
        {
            string str = (sender as Button).Content.ToString();
            if (numberBox.Text.Length < 19)
            {
                if (numberBox.Text == "0" && str != ".")
                {
                    numberBox.Text = str;
                }
                else if (str != "." || !numberBox.Text.Contains("."))
                {
                    numberBox.Text += str;
                }
            }
        }

        private void btnPM_Click(object sender, RoutedEventArgs e)
        {
            // Text that does not parse becomes 0, so "." turns into "0"; formatting also drops a
            // trailing point, e.g. "3." becomes "-3".
            double.TryParse(numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number);
            number = -number;
            numberBox.Text = number.ToString(CultureInfo.InvariantCulture);
        }

        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
            Number = 0;
            numberBox.Text = "0";
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Keeps at least one character, so the button never leaves the box empty.
            if (numberBox.Text.Length > 1)
            {
                numberBox.Text = numberBox.Text.Remove(numberBox.Text.Length - 1);
            }
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System and IME input as Key.ImeProcessed, so the real
            // key is taken from SystemKey or ImeProcessedKey before it is classified.
            var key = e.Key;
            if (key == Key.System)
                key = e.SystemKey;
            else if (key == Key.ImeProcessed)
                key = e.ImeProcessedKey;
            if (UserControls.KeyValidator.IsNumericKey(key))
            {
                // NumberKey Validation
                switch (key)
                {
                    // Only digit keys change the text here, and they append without the
                    // 19-character limit or the leading-zero replacement used by the buttons, e.g.
                    // "0" then typing 5 gives "05".
                    case Key.D1:
                    case Key.NumPad1:
                        numberBox.Text += "1";
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        numberBox.Text += "2";
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        numberBox.Text += "3";
                        break;
                    case Key.D4:
                    case Key.NumPad4:
                        numberBox.Text += "4";
                        break;
                    case Key.D5:
                    case Key.NumPad5:
                        numberBox.Text += "5";
                        break;
                    case Key.D6:
                    case Key.NumPad6:
                        numberBox.Text += "6";
                        break;
                    case Key.D7:
                    case Key.NumPad7:
                        numberBox.Text += "7";
                        break;
                    case Key.D8:
                    case Key.NumPad8:
                        numberBox.Text += "8";
                        break;
                    case Key.D9:
                    case Key.NumPad9:
                        numberBox.Text += "9";
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        numberBox.Text += "0";
                        break;
                }
            }
            else if (UserControls.KeyValidator.IsDeleteKey(key))
            {
                // delete
                numberBox.Text = "";
            }
            else if (UserControls.KeyValidator.IsBackspaceKey(key))
            {
                // backspace
                if (numberBox.Text.Length > 0)
                    numberBox.Text = numberBox.Text.Remove(numberBox.Text.Length - 1);
            }
            else if (UserControls.KeyValidator.IsEnterKey(key))
            {
                Submit();
            }
        }

        private void Submit()
        {
            // Number is overwritten with the parsed text, or 0 if it does not parse.
            double.TryParse(numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out Number);
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            Window.GetWindow(this).DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Submit();
        }
    }
}
