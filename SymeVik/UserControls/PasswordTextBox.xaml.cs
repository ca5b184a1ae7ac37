/*
 * A WPF input control whose template holds a masked PasswordBox, a watermark TextBlock and a
 * show-text check box, all found by name through Template.FindName. OnApplyTemplate links the
 * PasswordBox and the Text property in both directions. The watermark text is copied into the
 * TextBlock when it changes and again on load. While the check box is unchecked, focus moves to
 * the PasswordBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace SymeVik.UserControls
{
    /// <summary>
    /// 密码输入控件
    /// </summary>
    public partial class PasswordTextBox
    {
        /// <summary>
        /// Registered with "Password" as the default; every change runs OnWatermarkTextChanged.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register(
            "WatermarkText", typeof(string), typeof(PasswordTextBox), new PropertyMetadata("Password", OnWatermarkTextChanged));

        private static void OnWatermarkTextChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The empty catch swallows any failure, such as no template yet, so an early change
            // leaves the TextBlock as it is until the Loaded handler copies the text.
            try
            {
                PasswordTextBox textBox = (PasswordTextBox)sender;
                textBox.WatermarkText = (string)args.NewValue;
                // UpdateLayout runs a layout pass, which applies the template, so FindName can
                // reach the Watermark part.
                textBox.UpdateLayout();
                var watermark = textBox.Template.FindName("Watermark", textBox);
                if (watermark != null && watermark is TextBlock)
                {
                    ((TextBlock)watermark).Text = textBox.WatermarkText;
                }
            }
            catch
            {
            }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public PasswordTextBox()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // What is typed in the masked box is the control's Text, and a Text set through a
            // binding shows in the masked box.
            if (this.Template.FindName("PART_PasswordShower", this) is PasswordBox box)
            {
                box.Password = Text;
                // Each handler writes only when the two values differ, so a change made by one
                // handler does not bounce back through the other without end.
                box.PasswordChanged += (s, e) => { if (Text != box.Password) Text = box.Password; };
                TextChanged += (s, e) => { if (box.Password != Text) box.Password = Text; };
            }
        }

        private void PasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus can arrive before loading, when the template parts may not be there yet.
            if (!this.IsLoaded)
            {
                return;
            }

            var comp = this.Template.FindName("isShowTextCheckBox", this);
            if (comp != null && comp is CheckBox)
            {
                // A null IsChecked also fails the == false test, so an indeterminate check box
                // leaves focus where it is.
                if (((CheckBox)comp).IsChecked == false)
                {
                    var box = (PasswordBox)this.Template.FindName("PART_PasswordShower", this);
                    box.Focus();
                }
            }
        }

        private void PasswordTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Repeats the watermark lookup on load, so a value set before the template existed
            // still reaches the TextBlock.
            this.UpdateLayout();
            var watermark = this.Template.FindName("Watermark", this);
            if (watermark != null && watermark is TextBlock)
            {
                ((TextBlock)watermark).Text = WatermarkText;
            }
        }
    }
}
