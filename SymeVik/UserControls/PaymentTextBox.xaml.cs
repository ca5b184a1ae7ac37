/*
 * A text box for entering a payment, with a drop-down keypad that builds an amount two decimals at
 * a time and offers quick-pick cash buttons. MemoryNumber holds the amount in progress. Every
 * handler writes a two-decimal string to InputText, and its change callback copies that string
 * into Text. When the popup opens, the Cash0 button shows the current total, and Cash1 to Cash4
 * show amounts from Common.GetIntegerCash(total). The total button and the cash buttons set the
 * amount and then close the drop-down by unchecking PART_DropDownToggle. Total must be set before
 * the popup opens for those buttons to show the right figures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using SymeVik.Helper;

namespace SymeVik.UserControls
{
    public partial class PaymentTextBox : TextBox
    {
        public PaymentTextBox()
        {
            this.InitializeComponent();
            // Runs NumberKeyboard_IsVisibileChanged so the box takes focus each time it becomes
            // visible.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(NumberKeyboard_IsVisibileChanged);
        }

        private void NumberKeyboard_IsVisibileChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible is handled; becoming hidden returns at once.
            if (!(bool)e.NewValue)
            {
                return;
            }

            // Focusable is set first because Keyboard.Focus will not focus a non-focusable
            // element.
            this.Focusable = true;
            Keyboard.Focus(this);
        }


        /// <summary>
        /// The amount in progress, kept in units; each digit enters as hundredths, so typing 5, 0
        /// gives 0.05 and then 0.5.
        /// </summary>
        double MemoryNumber = 0;
        /// <summary>
        /// Copy of Total, updated by OnTotalChanged and read when the popup opens and by
        /// TotalButton_Click.
        /// </summary>
        double total = 0;
        /// <summary>
        /// Starting list of denominations; it is replaced with Common.GetIntegerCash(total) each
        /// time the popup opens.
        /// </summary>
        private List<int> iCash= new List<int>() { 1, 2, 5, 10, 20, 50 };

        public string InputText
        {
            get { return GetValue(InputTextValueProperty) as string; }
            set
            {
                // The cap of 15 characters only applies through this setter; values set by a
                // binding or by SetValue are stored uncut.
                if (value.Length < 15)
                {
                    SetValue(InputTextValueProperty, value);
                }
                else
                {
                    SetValue(InputTextValueProperty, value.Substring(0, 15));

                }
            }
        }

        /// <summary>
        /// Defaults to "0"; OnTextChanged pushes every new value into Text.
        /// </summary>
        public static readonly DependencyProperty InputTextValueProperty =
            DependencyProperty.Register("InputText", typeof(string), typeof(PaymentTextBox), new PropertyMetadata("0", OnTextChanged));

        public double Total
        {
            get { return (double)GetValue(TotalValueProperty); }
            set { SetValue(TotalValueProperty, value); }
        }

        public static readonly DependencyProperty TotalValueProperty =
            DependencyProperty.Register("Total", typeof(double), typeof(PaymentTextBox), new PropertyMetadata(0.0, OnTotalChanged));

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The hard cast throws if the template has no ToggleButton named PART_DropDownToggle.
            ToggleButton tBtn = (ToggleButton)this.Template.FindName("PART_DropDownToggle", this);
            tBtn.IsChecked = false;

        }


        #region Event Actions
        private static void OnTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            PaymentTextBox box = (PaymentTextBox)sender;
            box.Text = (string)args.NewValue;
        }

        private static void OnTotalChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            PaymentTextBox box = (PaymentTextBox)sender;
            box.total = (double)(args.NewValue);
        }


        #endregion

        #region Handle click for each button


        /// <summary>
        /// Handle click event of the number buttons
        /// </summary>
        /// <param name="sender"></param>
        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.Content != null)
            {
                // Makes hundredths from the button text, for example "3" becomes "0.03".
                string s = "0.0" + button.Content.ToString();
                double tmpNumber = 0;
                // A failed parse leaves tmpNumber at 0, so the click still shifts the value one
                // digit left.
                double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out tmpNumber);
                MemoryNumber = MemoryNumber * 10 + tmpNumber;
                InputText = DoubleToString(MemoryNumber, 2);
            }
        }



        /// <summary>
        /// Handle click event of the clear button
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            MemoryNumber = 0;
            InputText = DoubleToString(MemoryNumber, 2);


        }

        /// <summary>
        /// Handle click event of the backspace button
        /// </summary>
        private void BackspaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Dividing by ten removes the last digit, for example 0.5 becomes 0.05, and Math.Max
            // turns a negative amount into 0.
            MemoryNumber = Math.Max(0, MemoryNumber / 10);
            InputText = DoubleToString(MemoryNumber, 2);
            // Parsing the truncated display text back, in the current culture like DoubleToString,
            // makes the removed digit disappear: 12.34 becomes "1.23", which is 1.23.
            double.TryParse(InputText, out MemoryNumber);
        }

        /// <summary>
        /// Handle click event of the money buttons
        /// </summary>
        private void AddMoneyButton_Click(object sender, RoutedEventArgs e)
        {

            Button button = sender as Button;
            if (button != null && button.Content != null)
            {
                // Sets the amount to the button's whole number instead of adding to it;
                // non-numeric content makes Convert.ToInt32 throw.
                MemoryNumber = Convert.ToInt32(button.Content.ToString());


                InputText = DoubleToString(MemoryNumber, 2);
                ToggleButton tBtn = (ToggleButton)this.Template.FindName("PART_DropDownToggle", this);

                tBtn.IsChecked = false;
            }
        }

        /// <summary>
        /// Sets the amount back to 0 so the box shows "0".
        /// </summary>
        public void ClearInputText(bool isZero)
        {
            MemoryNumber = 0;
            InputText = DoubleToString(MemoryNumber, 2);
        }
        #endregion

        /// <summary>
        /// Handles the key up event of the keyboard popup.
        /// </summary>
        /// <param name="sender">The source of this event.</param>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            Key key = e.Key;

            if (key == Key.System)
            {
                // Alt combinations and IME input report their real key here; without this, they
                // would fall through every branch.
                key = e.SystemKey;
            }
            else if (key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }

            if (KeyValidator.IsNumericKey(key))
            { // Handle numbers
                switch (key)
                {
                    case Key.D1:
                    case Key.NumPad1:
                        // Same shift as the keypad buttons: 0.5 followed by 1 gives 5 + 0.01 =
                        // 5.01.
                        MemoryNumber = (MemoryNumber * 10) + 0.01;
                        break;


                    case Key.D2:
                    case Key.NumPad2:
                        MemoryNumber = (MemoryNumber * 10) + 0.02;

                        break;

                    case Key.D3:
                    case Key.NumPad3:
                        MemoryNumber = (MemoryNumber * 10) + 0.03;

                        break;

                    case Key.D4:
                    case Key.NumPad4:
                        MemoryNumber = (MemoryNumber * 10) + 0.04;

                        break;

                    case Key.D5:
                    case Key.NumPad5:
                        MemoryNumber = (MemoryNumber * 10) + 0.05;

                        break;

                    case Key.D6:
                    case Key.NumPad6:
                        MemoryNumber = (MemoryNumber * 10) + 0.06;

                        break;

                    case Key.D7:
                    case Key.NumPad7:
                        MemoryNumber = (MemoryNumber * 10) + 0.07;

                        break;

                    case Key.D8:
                    case Key.NumPad8:
                        MemoryNumber = (MemoryNumber * 10) + 0.08;

                        break;

                    case Key.D9:
                    case Key.NumPad9:
                        MemoryNumber = (MemoryNumber * 10) + 0.09;

                        break;

                    case Key.D0:
                    case Key.NumPad0:
                        // Zero only shifts, so 0.05 becomes 0.5.
                        MemoryNumber = (MemoryNumber * 10);

                        break;
                }

                InputText = DoubleToString(MemoryNumber, 2);

            }
            else if (KeyValidator.IsDeleteKey(key))
            { // Handle delete
                MemoryNumber = 0;
                InputText = DoubleToString(MemoryNumber, 2);
            }
            else if (KeyValidator.IsBackspaceKey(key))
            { // Handle backset
                // This path has no clamp at 0, so a negative amount keeps its sign.
                MemoryNumber = MemoryNumber / 10;
                InputText = DoubleToString(MemoryNumber, 2);
                double.TryParse(InputText, out MemoryNumber);
            }
            else if (KeyValidator.IsEnterKey(key))
            { // Handle enter key
                // Uses an as-cast with a null check, so Enter does nothing instead of throwing
                // when the toggle part is missing.
                ToggleButton tBtn = this.Template.FindName("PART_DropDownToggle", this) as ToggleButton;
                if (tBtn != null)
                {

                    tBtn.IsChecked = false;
                }


            }
            else if (KeyValidator.IsEscKey(key))
            {  // Handle esc key
            }
        }

        /// <summary>
        /// Rounds to scale + 1 decimals to drop binary residue, then truncates to scale decimals:
        /// "12.3456" becomes "12.34". Text without the culture's decimal separator is returned as
        /// is, so 5 shows "5".
        /// </summary>
        private string DoubleToString(double num, int scale)
        {
            string s = Math.Round(num, scale + 1).ToString();
            // ToString() without a provider formats with the current culture, so the separator
            // must come from that culture too.
            int index = s.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            int totalLen = s.Length;
            if (index != -1)
            {
                // Truncates without padding: "7.5" has index 1 and length 3, Min(1, 2) is 1, so
                // the result is "7.5".
                return s.Substring(0, index + 1 + Math.Min(totalLen - index - 1, scale));
            }
            else
            {
                return s;
            }
        }

        private void KeyBoardPopup_Opened(object sender, EventArgs e)
        {
            // The element count must be at least four, because Cash1 to Cash4 read items 0 to 3,
            // and a shorter list throws.
            iCash = Common.GetIntegerCash(total);
            Button CashButton = (Button)this.Template.FindName("Cash0", this);
            // Cash0 shows the total in the current culture's currency format, not in
            // DoubleToString form.
            CashButton.Content = total.ToString("C");

             CashButton = (Button)this.Template.FindName("Cash1", this);
            // With an empty format string, the int is written in the general format, for example
            // 20 becomes "20".
            CashButton.Content = iCash[0].ToString("");

             CashButton = (Button)this.Template.FindName("Cash2", this);
            CashButton.Content = iCash[1].ToString("");

             CashButton = (Button)this.Template.FindName("Cash3", this);
            CashButton.Content = iCash[2].ToString("");

             CashButton = (Button)this.Template.FindName("Cash4", this);
            CashButton.Content = iCash[3].ToString("");



            // Focus goes into the popup border so key presses are raised there while the keypad is
            // open.
            Border popupBorder = this.Template.FindName("PopupBorder", this) as Border;
            if (popupBorder != null)
            {
                popupBorder.Focusable = true;
                Keyboard.Focus(popupBorder);
            }
        }

        private void TotalButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Rounds the total to cents; for example, 12.345 becomes 12.34 under the default
            // banker's rounding.
            MemoryNumber = Math.Round( total,2);
            // Uses plain ToString, not DoubleToString, so the display shows the rounded value with
            // no truncation step, for example "12.5".
            InputText = MemoryNumber.ToString();
            // The hard cast throws if PART_DropDownToggle is absent; unchecking it is how this
            // button closes the keypad.
            ToggleButton tBtn = (ToggleButton)this.Template.FindName("PART_DropDownToggle", this);

            tBtn.IsChecked = false;
           
          
        }
    }
}
