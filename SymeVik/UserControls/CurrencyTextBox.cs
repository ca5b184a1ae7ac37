using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeVik.UserControls
{
    /// <summary>
    /// A text box for an amount. Number follows the text while it is typed (blank counts as 0);
    /// when the box loses focus or Enter is pressed, the text is rewritten from Number with two
    /// decimals and InputComplated is raised.
    /// </summary>
    public class CurrencyTextBox : TextBox
    {
        public static readonly DependencyProperty NumberProperty =
            DependencyProperty.Register("Number", typeof(decimal), typeof(CurrencyTextBox),
                new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNumberChanged));

        public decimal Number
        {
            get { return (decimal)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        public static readonly RoutedEvent InputComplatedEvent = EventManager.RegisterRoutedEvent(
            "InputComplated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CurrencyTextBox));

        public event RoutedEventHandler InputComplated
        {
            add { AddHandler(InputComplatedEvent, value); }
            remove { RemoveHandler(InputComplatedEvent, value); }
        }

        /// <summary>
        /// Set while Number is taken from the typed text, so the text is not rewritten under the
        /// caret.
        /// </summary>
        private bool _typing;

        public CurrencyTextBox()
        {
            Text = FormatNumber(Number);
        }

        private static void OnNumberChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var box = (CurrencyTextBox)sender;
            if (!box._typing)
            {
                box.Text = FormatNumber((decimal)args.NewValue);
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            decimal value = 0m;
            if (string.IsNullOrWhiteSpace(Text) || decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
            {
                _typing = true;
                try
                {
                    Number = value;
                }
                finally
                {
                    _typing = false;
                }
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            CompleteInput();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Enter)
            {
                CompleteInput();
            }
        }

        private void CompleteInput()
        {
            Text = FormatNumber(Number);
            RaiseEvent(new RoutedEventArgs(InputComplatedEvent));
        }

        private static string FormatNumber(decimal value)
        {
            return value.ToString("0.00", CultureInfo.CurrentCulture);
        }
    }
}
