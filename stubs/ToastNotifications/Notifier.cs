// Stand-in for the ToastNotifications package, which no registry serves: the notifier that
// App.ToastMessage configures and shows its messages through, written from that method's calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }

        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }

        public Dispatcher Dispatcher { get; set; }
    }

    /// <summary>
    /// Shows short-lived messages at the configured place. Each message closes itself when its
    /// lifetime ends; when the count limit is reached, the oldest open message closes first.
    /// </summary>
    public class Notifier
    {
        private readonly NotifierConfiguration _configuration = new NotifierConfiguration();
        private readonly List<Popup> _open = new List<Popup>();

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configureAction(_configuration);
        }

        internal void Show(string message, Brush background)
        {
            // Invoke runs at once when already on the dispatcher's thread, so a failure reaches
            // the caller.
            _configuration.Dispatcher.Invoke(() => ShowOnDispatcher(message, background));
        }

        private void ShowOnDispatcher(string message, Brush background)
        {
            var lifetime = _configuration.LifetimeSupervisor;

            while (_open.Count > 0 && _open.Count >= lifetime.MaximumNotificationCount.Count)
                Close(_open[0]);

            var content = new Border
            {
                Background = background,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(14, 8, 14, 8),
                Margin = new Thickness(0, 0, 0, 4),
                MaxWidth = 420,
                Child = new TextBlock
                {
                    Text = message ?? string.Empty,
                    Foreground = Brushes.White,
                    FontSize = 14,
                    TextWrapping = TextWrapping.Wrap
                }
            };
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var popup = new Popup
            {
                Child = content,
                AllowsTransparency = true,
                StaysOpen = true,
                Focusable = false
            };

            // Open messages of this notifier are stacked away from the corner.
            double stacked = 0;
            foreach (var other in _open)
                stacked += ((FrameworkElement)other.Child).DesiredSize.Height;

            _configuration.PositionProvider.Place(popup, content.DesiredSize, stacked);

            _open.Add(popup);
            popup.IsOpen = true;

            var timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher) { Interval = lifetime.NotificationLifetime };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Close(popup);
            };
            timer.Start();
        }

        private void Close(Popup popup)
        {
            popup.IsOpen = false;
            _open.Remove(popup);
        }
    }
}
