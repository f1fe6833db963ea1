/*
 * Extension methods let any MonoBehaviour run a routine wrapped in a TaskTheaded, which Unity
 * drives as an ordinary coroutine. Two shared marker objects sit alongside them.
 */
using System.Collections;
using UnityEngine;

namespace ThreadNinja {
	public static class Ninja {
		public static readonly object JumpToUnity = new object();
		public static readonly object JumpToBackground = new object();
	}
	public static class ThreadNinjaMonoBehaviourExtensions {
		/// <summary>
		/// Unity runs the wrapper, not the routine itself, and the caller gets the wrapper back
		/// through task.
		/// </summary>
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out TaskTheaded task) {
			task = new TaskTheaded(routine);
			return behaviour.StartCoroutine(task);
		}
		
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine) {
			TaskTheaded unused;
			return behaviour.StartCoroutineAsync(routine, out unused);
		}
	}
}
