/*
 * A four-function calculator control keeps two operands, a pending operator and a fresh-entry
 * flag, which all handlers share. Digit, point, sign, backspace and clear-entry presses edit the
 * display text, then re-parse it into whichever operand is active. An empty operator string means
 * the first operand is active. Operator presses chain calculations by folding the pending
 * operation into fistNumber, while equals shows the result and clears the operator. Dividing by
 * zero resets everything and shows "Error", and the control also resets each time it becomes
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.UserControls
{
    /// <summary>
    /// Interaction logic for Calculator.xaml
    /// </summary>
    public partial class Calculator : UserControl
    {
        /// <summary>
        /// Holds the first operand, and after any evaluation the running result that the next
        /// operation builds on.
        /// </summary>
        private double fistNumber;
        /// <summary>
        /// Operand typed after an operator; set back to 0 after every evaluation, so pressing an
        /// operator then equals uses 0.
        /// </summary>
        private double secondNumber;
        /// <summary>
        /// Pending operator, stored as the pressed button's content. The switches compare it with
        /// the literals "＋", "–", "×" and "÷", so the button contents must match exactly or no case
        /// runs.
        /// </summary>
        private string operationalSign = "";
        // True while the display shows a result, "Error" or an operand not yet typed after an operator.
        private bool newEntry;
        public Calculator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Example: display "0", press 7 gives "7", press "." gives "7.", and a second "." is
        /// ignored; from "0", pressing "." gives "0.".
        /// </summary>
        private void btnNumber_Click(object sender, RoutedEventArgs e)
        {
            string number = (sender as Button).Content.ToString();
            // After a result, "Error" or an operator, the next press replaces the display instead
            // of appending to it.
            if (newEntry)
                this.numberBox.Text = "0";
            newEntry = false;
            // The display is capped at 19 characters; further presses change neither the text nor
            // the operands.
            if (this.numberBox.Text.Length < 19)
            {
                if (this.numberBox.Text == "0" && number != ".")
                {
                    this.numberBox.Text = number;
                }
                else if (number != "." || !this.numberBox.Text.Contains("."))
                {
                    this.numberBox.Text = this.numberBox.Text + number;
                }
                // The whole display is re-parsed after each press so the active operand always
                // matches what is shown; "7." parses as 7 with NumberStyles.Float.
                if (operationalSign == "")
                {
                    // TryParse leaves 0 in the operand when the text does not parse.
                    double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fistNumber);
                }
                else
                {
                    double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out secondNumber);
                }
            }
        }

        /// <summary>
        /// Negates the displayed value and writes it to the active operand. Example: "12" becomes
        /// "-12". A trailing point is lost, so "7." becomes "-7".
        /// </summary>
        private void btnPM_Click(object sender, RoutedEventArgs e)
        {
            double number;
            double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            number = -number;
            this.numberBox.Text = number.ToString(CultureInfo.InvariantCulture);
            if (operationalSign == "")
            {
                double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fistNumber);
            }
            else
            {
                double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out secondNumber);
            }
        }

        /// <summary>
        /// Full reset of operands, operator and both displays.
        /// </summary>
        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
            fistNumber = 0;
            secondNumber = 0;
            operationalSign = "";
            this.numberBox.Text = "0";
            this.numberSighBox.Text = "";
        }

        /// <summary>
        /// Clears only the active operand and the display, keeping a pending operator so the second
        /// operand can be retyped.
        /// </summary>
        private void btnCE_Click(object sender, RoutedEventArgs e)
        {
            if (operationalSign == "")
            {
                fistNumber = 0;
            }
            else
            {
                secondNumber = 0;
            }
            this.numberBox.Text = "0";
        }

        /// <summary>
        /// With a pending operator and a freshly typed operand, this evaluates before installing
        /// the new operator. Example: 5 + 3 then × gives fistNumber 8 and the upper display "8 ×".
        /// When newEntry is set, only the operator is replaced, so pressing + then – just switches
        /// to –.
        /// </summary>
        private void btnSign_Click(object sender, RoutedEventArgs e)
        {
            if (operationalSign != "" && !newEntry)
            {
                double result;
                switch (operationalSign)
                {
                    case "＋":
                        result = fistNumber + secondNumber;
                        fistNumber = result;
                        secondNumber = 0;
                        operationalSign = (sender as Button).Content.ToString();
                        this.numberBox.Text = "0";
                        this.numberSighBox.Text = result.ToString() + " " + operationalSign;
                        break;
                    case "–":
                        result = fistNumber - secondNumber;
                        fistNumber = result;
                        secondNumber = 0;
                        operationalSign = (sender as Button).Content.ToString();
                        this.numberBox.Text = "0";
                        this.numberSighBox.Text = result.ToString() + " " + operationalSign;
                        break;
                    case "×":
                        {
                            result = fistNumber * secondNumber;
                            fistNumber = result;
                            secondNumber = 0;
                            operationalSign = (sender as Button).Content.ToString();
                            this.numberBox.Text = "0";
                            this.numberSighBox.Text = result.ToString() + " " + operationalSign;
                        }
                        break;
                    case "÷":
                        if (secondNumber != 0)
                        {
                            result = fistNumber / secondNumber;
                            fistNumber = result;
                            secondNumber = 0;
                            operationalSign = (sender as Button).Content.ToString();
                            this.numberBox.Text = "0";
                            this.numberSighBox.Text = result.ToString() + " " + operationalSign;
                        }
                        else
                        {
                            fistNumber = 0;
                            secondNumber = 0;
                            operationalSign = "";
                            this.numberBox.Text = "Error";
                            this.numberSighBox.Text = "";
                        }
                        break;
                }

            }
            else
            {
                // The typed value or running result is already in fistNumber, so only the display is
                // cleared for the second operand.
                this.numberBox.Text = "0";
                // After equals, fistNumber already holds the result, so pressing an operator
                // continues from it. Example: 9 – 4 = then + gives "5 +".
                operationalSign = (sender as Button).Content.ToString();
                this.numberSighBox.Text = fistNumber.ToString() + " " + operationalSign;
            }
            // This is set in both branches so that repeated operator presses do not re-evaluate
            // with the same operand.
            newEntry = true;
        }

        /// <summary>
        /// Equals applies the pending operator and shows the result with invariant formatting. It
        /// does nothing when no operator is pending, so a second equals press has no effect.
        /// Example: 5 + = gives 5, 5 × = gives 0, and 5 ÷ = gives "Error".
        /// </summary>
        private void btnOperational_Click(object sender, RoutedEventArgs e)
        {
            if (operationalSign != "")
            {
                double result;
                switch (operationalSign)
                {
                    case "＋":
                        result = fistNumber + secondNumber;
                        fistNumber = result;
                        secondNumber = 0;
                        operationalSign = "";
                        this.numberBox.Text = result.ToString(CultureInfo.InvariantCulture);
                        this.numberSighBox.Text = "";
                        break;
                    case "–":
                        result = fistNumber - secondNumber;
                        fistNumber = result;
                        secondNumber = 0;
                        operationalSign = "";
                        this.numberBox.Text = result.ToString(CultureInfo.InvariantCulture);
                        this.numberSighBox.Text = "";
                        break;
                    case "×":
                        {
                            result = fistNumber * secondNumber;
                            fistNumber = result;
                            secondNumber = 0;
                            operationalSign = "";
                            this.numberBox.Text = result.ToString(CultureInfo.InvariantCulture);
                            this.numberSighBox.Text = "";
                        }
                        break;
                    case "÷":
                        if (secondNumber != 0)
                        {
                            result = fistNumber / secondNumber;
                            fistNumber = result;
                            secondNumber = 0;
                            operationalSign = "";
                            this.numberBox.Text = result.ToString(CultureInfo.InvariantCulture);
                            this.numberSighBox.Text = "";
                        }
                        else
                        {
                            fistNumber = 0;
                            secondNumber = 0;
                            operationalSign = "";
                            this.numberBox.Text = "Error";
                            this.numberSighBox.Text = "";
                        }
                        break;
                }
                // A digit typed after a result starts a new first operand, because the operator is
                // now empty; the result in fistNumber is then overwritten.
                newEntry = true;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.numberBox.Text.Length > 1)
            {
                this.numberBox.Text = this.numberBox.Text.Remove(this.numberBox.Text.Length - 1);
            }
            else
            {
                this.numberBox.Text = "0";
            }
            if (this.numberBox.Text == "-")
                this.numberBox.Text = "0";
            // The shortened text is re-parsed into the active operand, so "12" becomes "1" and the
            // operand becomes 1.
            if (operationalSign == "")
            {
                double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fistNumber);
            }
            else
            {
                double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out secondNumber);
            }
        }

        /// <summary>
        /// Mirrors the digit and backspace buttons for the keyboard, covering the top-row and
        /// numpad digits. No key here enters a point, an operator or equals.
        /// </summary>
        private void Calculator_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                // Key names give the digit once the prefix is stripped: NumPad7 becomes "7" and D7
                // becomes "7".
                string number = e.Key.ToString();
                number = number.Replace("NumPad","");
                number = number.Replace("D", "");
                if (newEntry)
                    this.numberBox.Text = "0";
                newEntry = false;
                if (this.numberBox.Text.Length < 19)
                {
                    // No point key exists here, so a lone "0" is always replaced rather than
                    // extended.
                    if (this.numberBox.Text == "0")
                    {
                        this.numberBox.Text = number;
                    }
                    else
                    {
                        this.numberBox.Text = this.numberBox.Text + number;
                    }
                    if (operationalSign == "")
                    {
                        double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fistNumber);
                    }
                    else
                    {
                        double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out secondNumber);
                    }
                }
            }
            else if (e.Key == Key.Back)
            {
                if (this.numberBox.Text.Length > 1)
                {
                    this.numberBox.Text = this.numberBox.Text.Remove(this.numberBox.Text.Length - 1);
                }
                else
                {
                    this.numberBox.Text = "0";
                }
                if (this.numberBox.Text == "-")
                    this.numberBox.Text = "0";
                if (operationalSign == "")
                {
                    double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out fistNumber);
                }
                else
                {
                    double.TryParse(this.numberBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out secondNumber);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// IsVisibleChanged fires on both show and hide; only showing resets the operands, operator
        /// and displays.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                fistNumber = 0;
                secondNumber = 0;
                operationalSign = "";
                this.numberBox.Text = "0";
                this.numberSighBox.Text = "";
            }
            
        }
    }
}
