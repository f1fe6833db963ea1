/*
 * Coroutine and component helpers for MonoBehaviours. The timeout and expected-time variants start
 * two coroutines on the same behaviour: CoroutineWithFinishResult steps the caller's routine by
 * hand and sets finished when it runs out. The driver coroutine polls that flag each frame and
 * reports progress; on timeout it sets shouldStop so the inner stepping ends. The reflection
 * copiers duplicate properties and fields declared on a component's own type, and the completion
 * helpers run an action once a routine or an unscaled timer ends.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Reflection;
using System.Collections.Generic;

public class WaitForSecondsUnscaled : CustomYieldInstruction {
	private float time;
	public WaitForSecondsUnscaled (float time) {
		this.time = time;
	}
	public override bool keepWaiting {
		get {
			// Unity polls keepWaiting once per frame, so the remaining time drains by unscaled
			// delta and Time.timeScale has no effect; each instance is used up once time reaches
			// 0.
			time -= Time.unscaledDeltaTime;
			return time > 0;
		}
	}
}

public class WaitForAnimatorInit : CustomYieldInstruction {
	private readonly Animator animator;
	public WaitForAnimatorInit(Animator animator) {
		this.animator = animator;
	}
	public override bool keepWaiting {
		get {
			return !animator.isInitialized;
		}
	}
}

public static class MonoBeahaviourExtensions
{
	/// <summary>
	/// State shared between a driver and CoroutineWithFinishResult: the driver sets shouldStop, and
	/// the runner sets finished.
	/// </summary>
	class ExecutingCoroutine {
		public IEnumerator routine;
		public bool shouldStop;
		public bool finished;
	}

	public static bool PlayAnimation(this MonoBehaviour obj, string animation) {
		if (obj.GetComponent<Animation>() != null) {
			obj.GetComponent<Animation>().Play(animation);
			return true;
		} else {
			Log.e("[PlayAnimation] can't find animation for object " + obj.name);
			return false;
		}
	}

	public static bool PlayAnimationIfExist<T>(this T obj, string animation) where T : MonoBehaviour {

		if (obj.GetComponent<Animation>() != null) {
			// The indexer yields null for a missing clip, so nothing plays, yet true is still
			// returned because the component exists.
			if (obj.GetComponent<Animation>()[animation]) {
				obj.GetComponent<Animation>().Play(animation);
			}
			return true;
		} else {
			return false;
		}
	}

	public static Coroutine StartCoroutineWithTimeout(this MonoBehaviour mb, IEnumerator routine, float timeout, Action<float> progressCallback = null)
	{
		return mb.StartCoroutine(CoroutineWithTimeout(mb, routine, timeout, progressCallback));
	}

	static IEnumerator CoroutineWithTimeout(MonoBehaviour mb, IEnumerator routine, float timeout, Action<float> progressCallback)
	{
		var finishTime = Time.unscaledTime + timeout;

		var executingCoroutine = new ExecutingCoroutine();
		executingCoroutine.routine = routine;
		mb.StartCoroutine(CoroutineWithFinishResult(executingCoroutine));

		// Both clocks use unscaled time, so a timeScale pause does not hold back the timeout; with
		// timeout 4 and 1 second elapsed, progress is 1 - 3/4 = 0.25.
		while (!executingCoroutine.finished && Time.unscaledTime < finishTime) {
			if (progressCallback != null) {
				var progress = 1f - ((finishTime - Time.unscaledTime) / timeout);
				progressCallback(Mathf.Clamp01(progress));
			}
			yield return null;
		}

		if (!executingCoroutine.finished) {
			// The runner reads shouldStop only when it resumes, so the caller's routine is left
			// unfinished rather than run to its end.
			executingCoroutine.shouldStop = true;
		}

		// 1 is reported whether the routine finished or timed out.
		if (progressCallback != null) {
			progressCallback(1f);
		}
	}

	static IEnumerator CoroutineWithFinishResult(ExecutingCoroutine executingCoroutine) {
		while (!executingCoroutine.shouldStop) {
			if (executingCoroutine.routine.MoveNext()) {
				// Forwarding Current lets Unity honor the inner routine's yield instructions, such
				// as WaitForSeconds.
				yield return executingCoroutine.routine.Current;
			} else {
				executingCoroutine.finished = true;
				yield break;
			}
		}
	}

	public static IEnumerator ProxyCoroutine(Coroutine coroutine)
	{
		// Wraps a running Coroutine as an IEnumerator so it can be passed to helpers that take
		// one; it ends when that coroutine ends.
		yield return coroutine;
	}

	public static Coroutine StartCoroutineWithExpectedTime(this MonoBehaviour mb, IEnumerator routine,
		float expectedTime, Action<float> progressCallback)
	{
		return mb.StartCoroutine(CoroutineWithExpectedTime(mb, routine, expectedTime, progressCallback));
	}

	static IEnumerator CoroutineWithExpectedTime(MonoBehaviour mb, IEnumerator routine,
		float expectedTime, Action<float> progressCallback)
	{
		var executingCoroutine = new ExecutingCoroutine();
		executingCoroutine.routine = routine;
		mb.StartCoroutine(CoroutineWithFinishResult(executingCoroutine));

		var startTime = Time.unscaledTime;
		// With expectedTime 0 the callback gets 0 once and nothing more until 1 at the end;
		// progressCallback is called without a null check here, so it must be set.
		if (expectedTime == 0) {
			progressCallback(0);
		}
		while (!executingCoroutine.finished) {
			if (expectedTime != 0) {
				var currentTime = Time.unscaledTime - startTime;
				// Progress approaches 1 without reaching it: with expectedTime 4, after 4 seconds
				// it is 1 - 1 / (4 * 2 / 4 + 1), about 0.67.
				var progress = 1f - 1f / (currentTime * Mathf.Sqrt(currentTime) / expectedTime + 1f);
				progressCallback(Mathf.Clamp01(progress));
			}
			yield return null;
		}
		progressCallback(1f);
	}

	public static T GetCopyOf<T>(this Component comp, T other) where T : Component
	{
		var type = comp.GetType();
		// Requires the exact same runtime type; a subclass or a base class returns null.
		if (type != other.GetType()) {
			return null;// type mis-match
		}
		// DeclaredOnly limits the copy to members declared on this type, leaving those inherited
		// from base classes untouched.
		var flags = BindingFlags.Public | BindingFlags.NonPublic
			| BindingFlags.Instance | BindingFlags.DeclaredOnly;
		var props = type.GetProperties(flags);
		foreach (var prop in props) {
			if (prop.CanWrite) {
				try {
					prop.SetValue(comp, prop.GetValue(other, null), null);
				} catch {
					Log.e("Can't set value for {0}", prop);
				}
			}
		}
		var fields = type.GetFields(flags);
		foreach (var field in fields) {
			field.SetValue(comp, field.GetValue(other));
		}
		return comp as T;
	}

	public static Component CopyComponentFrom(this GameObject self, Component other)
	{
		var type = other.GetType();
		// The new component has other's runtime type, so the member lists below match type for
		// type.
		var newComp = self.AddComponent(type);
		var flags = BindingFlags.Public | BindingFlags.NonPublic
			| BindingFlags.Instance | BindingFlags.DeclaredOnly;
		var props = type.GetProperties(flags);
		foreach (var prop in props) {
			if (prop.CanWrite) {
				try {
					prop.SetValue(newComp, prop.GetValue(other, null), null);
				} catch {
					Log.e("Can't set value for {0}", prop);
				}
			}
		}
		var fields = type.GetFields(flags);
		foreach (var field in fields) {
			field.SetValue(newComp, field.GetValue(other));
		}
		return newComp;
	}

	public static Coroutine StartCoroutineWithCompletion(this MonoBehaviour mb, IEnumerator routine, Action action)
	{
		return mb.StartCoroutine(CoroutineWithCompletion(routine, action));
	}

	public static Coroutine StartCoroutineWithCompletion(this MonoBehaviour mb, float time, Action action)
	{
		return mb.StartCoroutine(CoroutineWithCompletion(UnscaledTimer(time), action));
	}

	static IEnumerator CoroutineWithCompletion(IEnumerator routine, Action action)
	{
		while (routine.MoveNext()) {
			yield return routine.Current;
		}
		// The action runs only if the routine reaches its end; stopping the coroutine earlier
		// skips it.
		if (action != null)
			action();
	}

	static IEnumerator UnscaledTimer(float time)
	{
		var start = 0f;
		do {
			// Yielding before the first check makes the timer last at least one frame, even for
			// time 0.
			yield return null;
			start += Time.unscaledDeltaTime;
		} while (start < time);
	}

	public static Component AddComponent(this GameObject go, Type type, Component toAdd)
	{
		var comp = go.AddComponent(type);
		// If toAdd's runtime type differs from type, GetCopyOf returns null and the added
		// component stays on the object uncopied.
		return comp.GetCopyOf(toAdd);
	}
}
