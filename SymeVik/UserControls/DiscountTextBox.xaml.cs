/*
 * Wraps a text box whose template offers a percent and a money radio button, each with its own
 * inner text box, and keeps the DiscountType property and the checked button in step both ways.
 * When an inner box loses focus, the control's own Text is cut down to digits and one '.', then
 * reformatted either as a two-decimal percent capped at 100 or as a grouped two-decimal amount.
 * InputComplated is then raised, and Text is left empty when it cannot be parsed. Checking a radio
 * button after load clears Text, switches DiscountType and raises the matching routed event. On
 * load the current Text is copied into the active inner box and normalized once.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SymeVik.Model;

namespace SymeVik.UserControls
{
    /// <summary>
    /// DiscountTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class DiscountTextBox : TextBox
    {
        /// <summary>
        /// Defaults to Percent; the change callback checks the radio button that matches the new
        /// value.
        /// </summary>
        public static readonly DependencyProperty DiscountTypeProperty =
            DependencyProperty.Register("DiscountType", typeof(DiscountType), typeof(DiscountTextBox),
                new PropertyMetadata(DiscountType.Percent, OnDiscountTypeChanged));

        /// <summary>
        /// Runs on every change of DiscountType, including changes made by the radio button
        /// handlers. Any exception, such as one from a template part that is not found, is
        /// swallowed, so the property still changes even if no button gets checked.
        /// </summary>
        private static void OnDiscountTypeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var tb = (DiscountTextBox)sender;
                // Assigning the value the property already holds does not raise this callback
                // again.
                tb.DiscountType = (DiscountType)args.NewValue;
                if (tb.DiscountType == DiscountType.Percent)
                {
                    ((RadioButton)tb.Template.FindName("percentRadioButton", tb)).IsChecked = true;
                }
                else
                {
                    var b = (RadioButton)tb.Template.FindName("moneyRadioButton", tb);
                    if (b != null)
                        b.IsChecked = true;
                }
            }
            catch
            {
            }
        }

        public DiscountType DiscountType
        {
            get => (DiscountType)GetValue(DiscountTypeProperty);
            set => SetValue(DiscountTypeProperty, value);
        }

        public static readonly RoutedEvent PercentButtonCheckedEvent = EventManager.RegisterRoutedEvent(
            "PercentButtonChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DiscountTextBox));

        public event RoutedEventHandler PercentButtonChecked
        {
            add { AddHandler(PercentButtonCheckedEvent, value); }
            remove { RemoveHandler(PercentButtonCheckedEvent, value); }
        }

        public static readonly RoutedEvent MoneyButtonCheckedEvent = EventManager.RegisterRoutedEvent(
            "MoneyButtonChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DiscountTextBox));

        public event RoutedEventHandler MoneyButtonChecked
        {
            add { AddHandler(MoneyButtonCheckedEvent, value); }
            remove { RemoveHandler(MoneyButtonCheckedEvent, value); }
        }

        /// <summary>
        /// All three events bubble. InputComplated fires after every normalization, including one
        /// that fails and leaves Text empty.
        /// </summary>
        public static readonly RoutedEvent InputComplatedEvent = EventManager.RegisterRoutedEvent(
            "InputComplated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DiscountTextBox));

        public event RoutedEventHandler InputComplated
        {
            add { AddHandler(InputComplatedEvent, value); }
            remove { RemoveHandler(InputComplatedEvent, value); }
        }

        public DiscountTextBox()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Reads and rewrites this control's own Text, not the sender's. Traces: "1a2.5.0" filters
        /// to "12.50" and stays "12.50"; "150" is capped to "100" and ends as "100.00"; "abc"
        /// filters to "" and ends as "". InputComplated is raised in every case.
        /// </summary>
        private void percentTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var index = SelectionStart;
                var chars = Text.ToCharArray();
                char[] ret = new char[0];
                var floatCount = 0;
                foreach (var c in chars)
                {
                    // Keeps ASCII digits and only the first '.'. Signs, letters and characters
                    // such as ',' are dropped, so "1,234" becomes "1234", which is then capped to
                    // 100.
                    if ((c >= '0' && c <= '9') || c == '.')
                    {
                        if (c == '.')
                        {
                            if (floatCount >= 1)
                                continue;
                            floatCount++;
                        }
                        ret = ret.Concat(new[] { c }).ToArray();
                    }
                }
                Text = new string(ret);
                // Puts the caret back where it was before Text was replaced; the formatting steps
                // below replace Text again.
                SelectionStart = index;
                try
                {
                    // An empty or unparsable string throws here. The finally block below still
                    // runs, its own parse throws again, and the outer catch clears Text.
                    var d = double.Parse(Text, CultureInfo.InvariantCulture);
                    if (d > 100)
                    {
                        Text = "100";
                        SelectionStart = Text.Length;
                    }
                    if (d < 0)
                    {
                        Text = "0";
                        SelectionStart = Text.Length;
                    }
                }
                finally
                {
                    // "100" formats as 1.0.
                    if (Text == "100")
                    {
                        Text = FormattableString.Invariant($"{1.0:P}");
                    }
                    else
                    {
                        // The value is divided by 100. For example, "25" gives 0.25, which formats as
                        // 25.00 %.
                        Text = FormattableString.Invariant($"{double.Parse(Text, CultureInfo.InvariantCulture) / 100:P}");
                    }
                    // Removes the percent sign and the space that the invariant percent pattern
                    // puts before it, leaving for example "25.00".
                    Text = Text.Replace("%", "").Trim();
                }
            }
            catch
            {
                // Any parse failure leaves the box empty rather than holding the filtered text.
                Text = "";
            }
            finally
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs(InputComplatedEvent);
                RaiseEvent(newEventArgs);
            }
        }

        /// <summary>
        /// Keeps only digits and the first '.', then formats the result as currency with '.' decimals
        /// and strips the currency symbol. For example, "12.5" becomes "12.50".
        /// </summary>
        private void moneyTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var index = SelectionStart;
                var chars = Text.ToCharArray();
                char[] ret = new char[0];
                var floatCount = 0;
                foreach (var c in chars)
                {
                    if ((c >= '0' && c <= '9') || c == '.')
                    {
                        if (c == '.')
                        {
                            if (floatCount >= 1)
                                continue;
                            floatCount++;
                        }
                        ret = ret.Concat(new[] { c }).ToArray();
                    }
                }
                Text = new string(ret);
                SelectionStart = index;
                // A new NumberFormatInfo carries invariant settings, so the amount gets two
                // decimals and ',' grouping: "1234.5" becomes "1,234.50" once the symbol is
                // removed. An empty string throws here and ends in the catch.
                Text = double.Parse(Text, CultureInfo.InvariantCulture).ToString("C", new NumberFormatInfo { CurrencySymbol = App.CurrencySymbol });
                Text = Text.Replace(App.CurrencySymbol, "");
            }
            catch
            {
                Text = "";
            }
            finally
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs(InputComplatedEvent);
                RaiseEvent(newEventArgs);
            }
        }

        private void discountTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured before any radio button is checked, because the Checked handlers clear Text
            // once the control is loaded.
            var text = Text;
            if (DiscountType == DiscountType.Percent)
            {
                ((RadioButton)Template.FindName("percentRadioButton", this)).IsChecked = true;
                ((ComplexTextBox)Template.FindName("percentTextBox", this)).Text = text;
                // The normalizer works on this control's own Text, so the initial value is
                // reformatted and InputComplated is raised once at load.
                percentTextBox_LostFocus(sender, e);
            }
            else
            {
                ((RadioButton)Template.FindName("moneyRadioButton", this)).IsChecked = true;
                ((ComplexTextBox)Template.FindName("moneyTextBox", this)).Text = text;
                moneyTextBox_LostFocus(sender, e);
            }
        }

        private void percentRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checks that happen before load are ignored, so the initial Text is kept and no event
            // fires.
            if (IsLoaded)
            {
                Text = "";
                // Setting DiscountType runs its callback, which checks this same button again; it
                // is already checked, so no second Checked event follows.
                DiscountType = DiscountType.Percent;
                RoutedEventArgs newEventArgs = new RoutedEventArgs(PercentButtonCheckedEvent);
                RaiseEvent(newEventArgs);
            }
        }

        private void moneyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                Text = "";
                DiscountType = DiscountType.Money;
                RoutedEventArgs newEventArgs = new RoutedEventArgs(MoneyButtonCheckedEvent);
                RaiseEvent(newEventArgs);
            }
        }

        /// <summary>
        /// A blank box is shown as "0" rather than left empty.
        /// </summary>
        private void discountTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Text))
                Text = "0";
        }
    }
}
