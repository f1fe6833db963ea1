/*
 * Collects pending notifications from every registered notifier, orders them by delay, thins them
 * out and hands each survivor to LocalNotifications for scheduling, all through one lazily created
 * shared instance. ScheduleAll must run fetch, sort and filter in that order, because fetching
 * clears the previous batch and the filter only works on a sorted list. Spacing rules come from
 * the NotificationSettings balance object when it exists, with five-minute defaults otherwise.
 * CancelAll asks every notifier for its highest Android id and cancels everything up to the
 * largest one.
 */
using Balance;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotificationManager
{
    private static LocalNotificationManager instance;

    private List<LocalNotification> notifications = new List<LocalNotification>();
    private List<IGetNotifications> notifiers = new List<IGetNotifications>();

    public LocalNotificationManager()
    {

    }

    private void ClearPending()
    {
        notifications.Clear();
    }

    private void FetchFromNotifiers()
    {
        ClearPending();

        foreach (var notifier in notifiers)
        {
            notifications.AddRange(notifier.GetFetchedNotifications());
        }
    }

    private void SortNotifications()
    {
        notifications.Sort((LocalNotification left, LocalNotification right) =>
        {
            // The difference is cut to whole seconds, so delays less than a second apart compare
            // equal, and because List.Sort is not stable their relative order can change.
            return (int)((left.notifyAfter - right.notifyAfter).TotalSeconds);
        });
    }

    /// <summary>
    /// Each notification is compared with the last one kept, not the last one seen: with
    /// five-minute rules, delays of 3, 6, 9 and 12 minutes keep only 6 and 12, since 3 is too early
    /// and 9 is only 3 minutes after 6.
    /// </summary>
    private void RemoveByTimeInterval()
    {
        var minimalTimeBetweenNotifications = TimeSpan.FromMinutes(5);
        var firstNotificationMinDelay = TimeSpan.FromMinutes(5);

        var settings = settigns;
        if (settings)
        {
            minimalTimeBetweenNotifications = settings.intervalBetweenNotifications;
            firstNotificationMinDelay = settings.firstNotificationMinDelay;
        }
        var filteredNotifications = new List<LocalNotification>();
        foreach (var notification in notifications)
        {
            // notifyAfter is a delay measured from scheduling time, so anything sooner than the
            // minimum first delay is dropped outright.
            if (notification.notifyAfter < firstNotificationMinDelay)
            {
                continue;
            }

            if (filteredNotifications.Count == 0)
            {
                filteredNotifications.Add(notification);
            }
            else
            {
                var timeSpan = notification.notifyAfter - filteredNotifications[filteredNotifications.Count - 1].notifyAfter;
                if (timeSpan < minimalTimeBetweenNotifications)
                {
                    continue;
                }

                filteredNotifications.Add(notification);
            }
        }
        notifications = filteredNotifications;
    }

    public void RemoveAll()
    {
        // Only the notifier list is cleared; notifications already fetched stay until the next
        // fetch.
        notifiers.Clear();
    }

    public void AddNotifier(IGetNotifications notifier)
    {
        notifiers.Add(notifier);
    }

    public void RemoveNotifier(IGetNotifications notifier)
    {
        notifiers.Remove(notifier);
    }

    public void ScheduleAll()
    {
        FetchFromNotifiers();
        SortNotifications();
        RemoveByTimeInterval();

        foreach (var notification in notifications)
        {
            LocalNotifications.ScheduleLocalNotification(notification);
        }
    }

    private NotificationSettings settigns => SingletonBalanceObject<NotificationSettings>.Instance;

    public void CancelAll()
    {
        // Starts at 0, so with no notifiers the cancel call receives 0.
        int maxNotificationId = 0;

        foreach (var notifier in notifiers)
        {
            maxNotificationId = Mathf.Max(maxNotificationId, notifier.MaxAndroidNotificationId);
        }

        LocalNotifications.CancelAllLocal(maxNotificationId);
    }

    public static LocalNotificationManager GetInstance()
    {
        if (instance == null)
        {
            instance = new LocalNotificationManager();
            // Notifications are enabled only once, when the instance is first created.
            LocalNotifications.Enable(true);
        }

        return instance;
    }
};

namespace Balance
{
    public class NotificationSettings : SingletonBalanceObject<NotificationSettings>
    {
        public TimeSpanContainer intervalBetweenNotifications;
        public TimeSpanContainer firstNotificationMinDelay;
    }
}
