/*
 * Describes a local notification, with separate Android and iOS settings. The static hooks
 * schedule or cancel notifications, but both only write a log line, and scheduling does even that
 * only after Enable(true). A listener component asks LocalNotificationManager to schedule
 * everything when the app pauses or quits, and to cancel everything when it resumes.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalNotification
{
	public string Title;
	public string Body;
	public string Action;

	public string soundFile;

	/// <summary>
	/// Unity doesn't serialize TimeSpan, so this is hidden from the inspector and must be set from
	/// code.
	/// </summary>
	[HideInInspector]
	public TimeSpan notifyAfter;

	public AndroidParameters androidParameters = new AndroidParameters();
	public iOSParameters iosParameters = new iOSParameters();

	public class AndroidParameters
	{
		public int id = 0;
	}

	public class iOSParameters
	{
		public int badgeNumber = 0;
	}
}

public class LocalNotifications
{
	class Log : LogModule<LogModuleConfigs.PushNotifications> {}

	/// <summary>
	/// Off by default, so ScheduleLocalNotification returns at once until Enable(true) is called.
	/// </summary>
	private static bool enabled = false;

	public static void ScheduleLocalNotification(LocalNotification notification)
	{
		if(!enabled)
		{
			return;
		}

		Log.i("Schedule local notification {0} '{1}' after {2}", notification.androidParameters.id, notification.Body, notification.notifyAfter);
	}

	public static void CancelAllLocal(int maxAndroidNotificationId)
	{
		Log.i("Cancel All Local Notifications ids from 0 to {0}", maxAndroidNotificationId);
	}

	public static void Enable(bool enable)
	{
		enabled = enable;
	}

	public static bool IsEnabled()
	{
		return enabled;
	}
}

public class LocalNotificationsListener : MonoBehaviour
{
	public LocalNotificationsListener()
	{
	}

	/// <summary>
	/// pauseStatus is true when the app goes to the background and false when it returns to the
	/// foreground.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			LocalNotificationManager.GetInstance().ScheduleAll();
		}
		else
		{
			LocalNotificationManager.GetInstance().CancelAll(); 
		}
	}

	void OnApplicationQuit()
	{
		LocalNotificationManager.GetInstance().ScheduleAll();
	}
}
