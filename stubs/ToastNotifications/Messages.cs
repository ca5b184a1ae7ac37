// Stand-in for the ToastNotifications package, which no registry serves: the four kinds of
// message App.ToastMessage shows, each in its own colour.
using System.Windows.Media;

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        private static readonly Brush InformationBrush = Frozen(Color.FromRgb(0x1E, 0x6F, 0xB8));
        private static readonly Brush ErrorBrush = Frozen(Color.FromRgb(0xC6, 0x28, 0x28));
        private static readonly Brush SuccessBrush = Frozen(Color.FromRgb(0x2E, 0x7D, 0x32));
        private static readonly Brush WarningBrush = Frozen(Color.FromRgb(0xE6, 0x7E, 0x00));

        public static void ShowInformation(this Notifier notifier, string message)
        {
            notifier.Show(message, InformationBrush);
        }

        public static void ShowError(this Notifier notifier, string message)
        {
            notifier.Show(message, ErrorBrush);
        }

        public static void ShowSuccess(this Notifier notifier, string message)
        {
            notifier.Show(message, SuccessBrush);
        }

        public static void ShowWarning(this Notifier notifier, string message)
        {
            notifier.Show(message, WarningBrush);
        }

        // Frozen brushes can be used from any dispatcher thread.
        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
