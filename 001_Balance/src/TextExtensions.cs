/*
 * Unity UI Text coroutines that reveal or recolor text one character at a time, all driven by
 * ProcessText, plus a color-to-hex helper for rich-text color tags.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public static class TextExtensions
{
	public static IEnumerator ProcessText(this Text text, Func<int, string> process, float timeForText, string str = null)
	{
		if (str == null)
		{
			str = text.text;
		}

		var delta = timeForText / str.Length;
		var deltaTime = Time.deltaTime;
		// delta is the time per character. While it is shorter than the frame time left, several
		// characters update in the same frame without waiting.
		for (var i = 0; i < str.Length; ++i)
		{
			text.text = process.Invoke(i);
			if (delta >= deltaTime)
			{
				yield return new WaitForSeconds(delta);
				deltaTime = Time.deltaTime;
			}
			else
			{
				deltaTime -= delta;
			}
		}
	}

	public static IEnumerator SmoothText(this Text text, string str, float timeForText)
	{
		yield return text.ProcessText(i =>
		{
			return str.Substring(0, i + 1);
		}, timeForText, str);
	}

	public static string ToRGBHex(this Color color)
	{
		Func<float, byte> f2B = f =>
		{
			f = Mathf.Clamp01(f);
			return (byte)(f * 255);
		};

		// Alpha is dropped and each channel is truncated, so 0.5 gives 127, written as "7F".
		return string.Format("#{0:X2}{1:X2}{2:X2}", f2B(color.r), f2B(color.g), f2B(color.b));
	}

	public static IEnumerator SmoothTextColor(this Text text, Color color, float timeForText)
	{
		var str = text.text;
		yield return text.ProcessText(i => {
			// The closing tag moves one character right at each step, so the colored prefix grows.
			return string.Format("<color={0}>{1}", color.ToRGBHex(), str.Insert(i + 1, "</color>"));
		}, timeForText, str);
	}
}
