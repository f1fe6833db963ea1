/*
 * Gives the fetched local notifications and the highest notification id in use on Android.
 */
using System.Collections.Generic;
using Balance;

public interface IGetNotifications
{
    List<LocalNotification> GetFetchedNotifications();
    int MaxAndroidNotificationId { get; }
}
