/*
 * Measures real time in milliseconds with one shared timer that can be paused; resuming restarts
 * the clock but keeps the stored elapsed part.
 */
using UnityEngine;

public class TimeStatistics
{
	class Timer
	{
		public float startTime;
		public float elapsed;
	}
	
	private static Timer timer = new Timer();
	
	public static long GetElapsedTimeAndReset()
	{
		var elapsedTime = (long)(1000f * (Time.realtimeSinceStartup - timer.startTime + timer.elapsed));
		
		// A reading under one millisecond does not reset the timer, so short spans keep adding up.
		if (elapsedTime != 0)
		{
			timer.startTime = Time.realtimeSinceStartup;
			timer.elapsed = 0f;
		}
		
		return elapsedTime;
	}
	
	public static void Start()
	{
		timer.startTime = Time.realtimeSinceStartup;
		timer.elapsed = 0f;
	}

	public static void Pause(bool paused)
	{
		if (paused)
		{
			timer.elapsed = GetElapsedTimeAndReset() / 1000f;
		}
		else
		{
			timer.startTime = Time.realtimeSinceStartup;
		}
	}
}
