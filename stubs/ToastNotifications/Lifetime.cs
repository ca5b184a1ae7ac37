// Stand-in for the ToastNotifications package, which no registry serves: how long messages
// stay and how many a notifier shows at once, as App.ToastMessage sets them.
using System;

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            if (count < 1) throw new ArgumentOutOfRangeException(nameof(count));
            return new MaximumNotificationCount(count);
        }
    }

    /// <summary>
    /// Each message closes after notificationLifetime; at most maximumNotificationCount are open
    /// at once.
    /// </summary>
    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount ?? throw new ArgumentNullException(nameof(maximumNotificationCount));
        }

        internal TimeSpan NotificationLifetime { get; }

        internal MaximumNotificationCount MaximumNotificationCount { get; }
    }
}
