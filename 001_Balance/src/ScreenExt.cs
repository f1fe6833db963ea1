/*
 * Converts physical centimeters to screen pixels and applies the result as the current
 * EventSystem's drag threshold.
 */
using UnityEngine;

public static class ScreenExt
{
	public static int CmToPixels(double cm)
	{
		var inches = cm / 2.54;
		// There are 2.54 cm per inch and the result is truncated, so 1 cm at 320 dpi gives 125.98
		// and then 125.
		var pixels = (int)(Screen.dpi * inches);
		return pixels;
	}
	/// <summary>
	/// dragThreshold in Centimeters.
	/// </summary>
	public static void SetEventSystemDragThreshold(double cm)
	{
		// With no active EventSystem it logs and leaves the threshold unchanged.
		if (!UnityEngine.EventSystems.EventSystem.current)
		{
			LogModule<LogModuleConfigs.Global>.e("Current EventSystem not available, can't set dragThreshold");
			return;
		}

		var pixelDragThreshold = CmToPixels(cm);
		LogModule<LogModuleConfigs.Global>.i("Set drag threshold to {0} cm. DPI: {1}. Result pixelDragThreshold: {2}.", cm, Screen.dpi, pixelDragThreshold);
		UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = pixelDragThreshold;
	}
}
