using System.Windows;
using System.Windows.Media;

namespace SymeVik.Views
{
    /// <summary>
    /// A modal question or notice with one or two buttons. After ShowDialog, WindowResultButton
    /// tells which button closed it: Left is the first button (e.g. Yes), Right the second. A
    /// window closed any other way counts as Right.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public enum MessageIcon
        {
            Question,
            Info,
            Error
        }

        public enum WindowResult
        {
            Left,
            Right
        }

        public WindowResult WindowResultButton { get; private set; }

        /// <summary>
        /// A null button2Text leaves only the first button.
        /// </summary>
        public MessageWindow(string message, string title, string button1Text, string button2Text, MessageIcon icon)
        {
            InitializeComponent();
            WindowResultButton = WindowResult.Right;

            Title = title;
            txtMessage.Text = message;
            btnLeft.Content = button1Text;
            if (button2Text == null)
            {
                btnRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnRight.Content = button2Text;
            }

            // Glyphs of the Segoe MDL2 Assets system font, as used by MainWindow's caption
            // buttons.
            switch (icon)
            {
                case MessageIcon.Question:
                    txtIcon.Text = "\uE897";
                    txtIcon.Foreground = Brushes.SteelBlue;
                    break;
                case MessageIcon.Info:
                    txtIcon.Text = "\uE946";
                    txtIcon.Foreground = Brushes.SteelBlue;
                    break;
                case MessageIcon.Error:
                    txtIcon.Text = "\uE783";
                    txtIcon.Foreground = Brushes.Firebrick;
                    break;
            }
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            WindowResultButton = WindowResult.Left;
            Close();
        }

        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            WindowResultButton = WindowResult.Right;
            Close();
        }
    }
}
