/*
 * Extends the standard text box with a front button, a behind button and a watermark text block,
 * all taken from the control's template by the names FrontButton, BehindButton and Watermark.
 * Seven dependency properties hold the button captions, font sizes, enabled flags and the
 * watermark string, and each change callback copies its new value onto the matching template part.
 * The Loaded handler pushes every current value again, covering values set before the template
 * parts existed and defaults that never raised a callback. Clicks on the two buttons are re-raised
 * as bubbling FrontTextClick and BehindTextClick routed events from the control itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace SymeVik.UserControls
{
    /// <summary>
    /// Interaction logic for ComplexTextBox.xaml
    /// </summary>
    public partial class ComplexTextBox : TextBox
    {
        /// <summary>
        /// Caption for the template's FrontButton; the default is null, which the callback and the
        /// Loaded handler both show as an empty string.
        /// </summary>
        public static readonly DependencyProperty FrontTextProperty =
        DependencyProperty.Register("FrontText", typeof(string),
        typeof(ComplexTextBox), new PropertyMetadata(null, new PropertyChangedCallback(OnFrontTextChanged)));

        /// <summary>
        /// Caption for the template's BehindButton, handled exactly like FrontText but on the other
        /// button.
        /// </summary>
        public static readonly DependencyProperty BehindTextProperty =
        DependencyProperty.Register("BehindText", typeof(string),
        typeof(ComplexTextBox), new PropertyMetadata(null, new PropertyChangedCallback(OnBehindTextChanged)));

        /// <summary>
        /// Font size for FrontButton; the default of 20.0 raises no change callback, so it only
        /// reaches the button through the Loaded handler.
        /// </summary>
        public static readonly DependencyProperty FrontTextSizeProperty =
        DependencyProperty.Register("FrontTextSize", typeof(double),
        typeof(ComplexTextBox), new PropertyMetadata(20.0, new PropertyChangedCallback(OnFrontTextSizeChanged)));

        public static readonly DependencyProperty BehindTextSizeProperty =
        DependencyProperty.Register("BehindTextSize", typeof(double),
        typeof(ComplexTextBox), new PropertyMetadata(20.0, new PropertyChangedCallback(OnBehindTextSizeChanged)));

        /// <summary>
        /// Enabled flag for FrontButton, default true; false disables the button, so it cannot be
        /// clicked to raise FrontTextClick.
        /// </summary>
        public static readonly DependencyProperty FrontTextEnabledProperty =
        DependencyProperty.Register("FrontTextEnabled", typeof(bool),
        typeof(ComplexTextBox), new PropertyMetadata(true, new PropertyChangedCallback(OnFrontTextEnabledChanged)));

        public static readonly DependencyProperty BehindTextEnabledProperty =
        DependencyProperty.Register("BehindTextEnabled", typeof(bool),
        typeof(ComplexTextBox), new PropertyMetadata(true, new PropertyChangedCallback(OnBehindTextEnabledChanged)));

        /// <summary>
        /// Watermark string copied into the template's Watermark text block; its default is an
        /// empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
        DependencyProperty.Register("WatermarkText", typeof(string),
        typeof(ComplexTextBox), new PropertyMetadata("", new PropertyChangedCallback(OnWatermarkTextChanged)));

        /// <summary>
        /// XAML and bindings call SetValue directly rather than this wrapper, so any logic tied to
        /// a change belongs in the callback, not in the setter.
        /// </summary>
        public string FrontText
        {
            get { return (string)GetValue(FrontTextProperty); }
            set { SetValue(FrontTextProperty, value); }
        }

        public string BehindText
        {
            get { return (string)GetValue(BehindTextProperty); }
            set { SetValue(BehindTextProperty, value); }
        }

        public double FrontTextSize
        {
            get { return (double)GetValue(FrontTextSizeProperty); }
            set { SetValue(FrontTextSizeProperty, value); }
        }

        public double BehindTextSize
        {
            get { return (double)GetValue(BehindTextSizeProperty); }
            set { SetValue(BehindTextSizeProperty, value); }
        }

        public bool FrontTextEnabled
        {
            get { return (bool)GetValue(FrontTextEnabledProperty); }
            set { SetValue(FrontTextEnabledProperty, value); }
        }

        public bool BehindTextEnabled
        {
            get { return (bool)GetValue(BehindTextEnabledProperty); }
            set { SetValue(BehindTextEnabledProperty, value); }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        /// <summary>
        /// Called by WPF whenever FrontText changes; sender is the control whose value changed and
        /// args.NewValue holds the new caption.
        /// </summary>
        private static void OnFrontTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The empty catch swallows every failure here, for example a null Template or a
            // FrontButton part that is not a Button, so the caption is simply left unchanged.
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                // Writes back the value that was just set; because it equals the current value,
                // WPF raises no further change and the callback does not recurse.
                textBox.FrontText = (string)args.NewValue;
                // Forces any pending layout pass to run before the template parts are looked up.
                textBox.UpdateLayout();
                if (textBox.FrontText != null)
                {
                    // FindName returns null when the template has no part of that name, and then
                    // nothing is set here; the Loaded handler fills the part in later.
                    if (textBox.Template.FindName("FrontButton", textBox) != null)
                    {
                        ((Button)textBox.Template.FindName("FrontButton", textBox)).Content = textBox.FrontText;
                    }
                }
                else
                {
                    // A null caption clears the button: setting FrontText to null leaves
                    // FrontButton showing "" rather than keeping the old text.
                    if (textBox.Template.FindName("FrontButton", textBox) != null)
                    {
                        ((Button)textBox.Template.FindName("FrontButton", textBox)).Content = "";
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same flow as OnFrontTextChanged but targets BehindButton.
        /// </summary>
        private static void OnBehindTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                textBox.BehindText = (string)args.NewValue;
                textBox.UpdateLayout();
                if (textBox.BehindText != null)
                {
                    if (textBox.Template.FindName("BehindButton", textBox) != null)
                    {
                        ((Button)textBox.Template.FindName("BehindButton", textBox)).Content = textBox.BehindText;
                    }
                }
                else
                {
                    if (textBox.Template.FindName("BehindButton", textBox) != null)
                    {
                        ((Button)textBox.Template.FindName("BehindButton", textBox)).Content = "";
                    }

                    if (textBox.Template.FindName("PART_ContentHost", textBox) != null)
                    {
                        var content_host = (ScrollViewer)textBox.Template.FindName("PART_ContentHost", textBox);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the new size onto FrontButton's FontSize, so setting FrontTextSize to 14 makes
        /// the button's text 14 device-independent units high.
        /// </summary>
        private static void OnFrontTextSizeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                textBox.FrontTextSize = (double)args.NewValue;
                textBox.UpdateLayout();
                if (textBox.Template.FindName("FrontButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("FrontButton", textBox)).FontSize = textBox.FrontTextSize;
                }
            }
            catch { }
        }

        /// <summary>
        /// Mirrors OnFrontTextSizeChanged for BehindButton.
        /// </summary>
        private static void OnBehindTextSizeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                textBox.BehindTextSize = (double)args.NewValue;
                textBox.UpdateLayout();
                if (textBox.Template.FindName("BehindButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("BehindButton", textBox)).FontSize = textBox.BehindTextSize;
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the flag onto FrontButton.IsEnabled; the box's own text input is not affected by
        /// this flag.
        /// </summary>
        private static void OnFrontTextEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                textBox.FrontTextEnabled = (bool)args.NewValue;
                textBox.UpdateLayout();
                if (textBox.Template.FindName("FrontButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("FrontButton", textBox)).IsEnabled = textBox.FrontTextEnabled;
                }
            }
            catch { }
        }

        /// <summary>
        /// Mirrors OnFrontTextEnabledChanged for BehindButton.
        /// </summary>
        private static void OnBehindTextEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                textBox.BehindTextEnabled = (bool)args.NewValue;
                textBox.UpdateLayout();
                if (textBox.Template.FindName("BehindButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("BehindButton", textBox)).IsEnabled = textBox.BehindTextEnabled;
                }
            }
            catch { }
        }

        /// <summary>
        /// The Watermark part is cast to TextBlock, so a template that uses another element type
        /// under that name throws, and the empty catch swallows it.
        /// </summary>
        private static void OnWatermarkTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                ComplexTextBox textBox = (ComplexTextBox)sender;
                textBox.WatermarkText = (string)args.NewValue;
                textBox.UpdateLayout();
                if (textBox.Template.FindName("Watermark", textBox) != null)
                {
                    ((TextBlock)textBox.Template.FindName("Watermark", textBox)).Text = textBox.WatermarkText;
                }
            }
            catch { }
        }

        /// <summary>
        /// Both events bubble: they start at this control and travel up through its ancestors until
        /// a handler marks them handled.
        /// </summary>
        public static readonly RoutedEvent FrontTextClickEvent = EventManager.RegisterRoutedEvent("FrontTextClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComplexTextBox));
        public static readonly RoutedEvent BehindTextClickEvent = EventManager.RegisterRoutedEvent("BehindTextClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComplexTextBox));

        /// <summary>
        /// Wrapper so code and XAML can subscribe with +=; it stores handlers through the routed
        /// event system rather than in a delegate field.
        /// </summary>
        public event RoutedEventHandler FrontTextClick
        {
            add { AddHandler(FrontTextClickEvent, value); }
            remove { RemoveHandler(FrontTextClickEvent, value); }
        }

        public event RoutedEventHandler BehindTextClick
        {
            add { AddHandler(BehindTextClickEvent, value); }
            remove { RemoveHandler(BehindTextClickEvent, value); }
        }

        /// <summary>
        /// Loads the partial class's XAML markup, which supplies the template and the event hookups
        /// used by the handlers below.
        /// </summary>
        public ComplexTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the control is loaded and its template parts exist, then applies all seven
        /// properties in one pass. Callbacks that fired earlier found no parts, and untouched
        /// defaults fired none, so without this pass a fresh control would show template captions,
        /// sizes and states instead of "", 20, 20, enabled, enabled and "".
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ComplexTextBox textBox = this;
                // Caption pass: a null FrontText again becomes an empty string, matching the
                // change callback.
                if (textBox.Template.FindName("FrontButton", textBox) != null)
                {
                    if (textBox.FrontText != null)
                    {
                        ((Button)textBox.Template.FindName("FrontButton", textBox)).Content = textBox.FrontText;
                    }
                    else { ((Button)textBox.Template.FindName("FrontButton", textBox)).Content = ""; ; }
                }

                if (textBox.Template.FindName("BehindButton", textBox) != null)
                {
                    if (textBox.BehindText != null)
                    {
                        ((Button)textBox.Template.FindName("BehindButton", textBox)).Content = textBox.BehindText;
                    }
                    else { ((Button)textBox.Template.FindName("BehindButton", textBox)).Content = ""; ; }
                }

                // Size pass: applies FrontTextSize and BehindTextSize, which are never null
                // because they are doubles.
                if (textBox.Template.FindName("FrontButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("FrontButton", textBox)).FontSize = textBox.FrontTextSize;
                }

                if (textBox.Template.FindName("BehindButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("BehindButton", textBox)).FontSize = textBox.BehindTextSize;
                }

                // Enabled pass: a box declared with FrontTextEnabled false gets a disabled
                // FrontButton from the start.
                if (textBox.Template.FindName("FrontButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("FrontButton", textBox)).IsEnabled = textBox.FrontTextEnabled;
                }

                if (textBox.Template.FindName("BehindButton", textBox) != null)
                {
                    ((Button)textBox.Template.FindName("BehindButton", textBox)).IsEnabled = textBox.BehindTextEnabled;
                }

                // The watermark is copied last; any exception in an earlier step skips it along
                // with every other step after the failure.
                if (textBox.Template.FindName("Watermark", textBox) != null)
                {
                    ((TextBlock)textBox.Template.FindName("Watermark", textBox)).Text = textBox.WatermarkText;
                }
            }
            catch { }
        }

        /// <summary>
        /// Raises FrontTextClick with this control as its source, so subscribers see the control
        /// rather than the inner button; the button's own Click event keeps its separate route.
        /// </summary>
        private void FrontButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FrontTextClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Same re-raising as FrontButton_Click, using BehindTextClickEvent.
        /// </summary>
        private void BehindButton_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BehindTextClickEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
