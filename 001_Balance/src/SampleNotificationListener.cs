/*
 * Registers itself with the shared notification manager on Start, right after cancelling all
 * pending ones, and supplies no notifications and a zero highest Android id.
 */
using System.Collections.Generic;

public class SampleNotificationListener : LocalNotificationsListener, IGetNotifications
{
    public SampleNotificationListener()
    {

    }

    void Start()
    {
        LocalNotificationManager.GetInstance().CancelAll();
        LocalNotificationManager.GetInstance().AddNotifier(this);
    }

    public int MaxAndroidNotificationId => 0;

    public List<LocalNotification> GetFetchedNotifications()
    {
        return new List<LocalNotification>();
    }
}
