/*
 * Extension helpers used across the game without a using line: random draws on System.Random,
 * random and weighted choice, searches and iteration over sequences, arrays and dictionaries,
 * double stepping, Unix time, Base64, localisation of a key, and engine helpers for vectors,
 * transforms, components, downloads and fading a whole GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

public static class SystemRandomExtensions
{
	/// <summary>
	/// A float in [0, 1).
	/// </summary>
	public static float NextFloat(this Random rnd)
	{
		return (float)rnd.NextDouble();
	}

	public static float value(this Random rnd)
	{
		return rnd.NextFloat();
	}

	/// <summary>
	/// Both ends included, so Range(1, 4) gives 1, 2, 3 or 4.
	/// </summary>
	public static int Range(this Random rnd, int min, int max)
	{
		return EngineExtensions.RandomExtensions.Range(rnd, min, max);
	}

	public static float Range(this Random rnd, float min, float max)
	{
		return min + (max - min) * rnd.NextFloat();
	}
}

public static class CollectionExtensions
{
	/// <summary>
	/// A uniformly drawn element, or default when there is none. Without a generator the engine's
	/// shared one is used.
	/// </summary>
	public static T RandomChoice<T>(this IEnumerable<T> source, Random rnd = null)
	{
		var list = source as IList<T> ?? source.ToList();
		if (list.Count == 0)
			return default(T);
		return list[rnd != null ? rnd.Next(list.Count) : UnityEngine.Random.Range(0, list.Count)];
	}

	public static T RandomChoiceProbability<T>(this IEnumerable<T> source, Random rnd) where T : IProbability
	{
		return source.RandomChoiceProbability(rnd, item => item.Probability);
	}

	/// <summary>
	/// Draws an element with a chance proportional to its weight; weights below zero count as zero.
	/// Returns default when nothing has weight.
	/// </summary>
	public static T RandomChoiceProbability<T>(this IEnumerable<T> source, Random rnd, Func<T, float> probability)
	{
		var items = source.Select(item => new KeyValuePair<T, float>(item, Math.Max(0f, probability(item)))).ToList();
		var roll = rnd.NextDouble() * items.Sum(item => item.Value);
		foreach (var item in items)
		{
			if (item.Value <= 0f)
				continue;
			roll -= item.Value;
			if (roll < 0)
				return item.Key;
		}
		return items.LastOrDefault(item => item.Value > 0f).Key;
	}

	/// <summary>
	/// Runs over a copy, so the action may change the source.
	/// </summary>
	public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
	{
		foreach (var item in source.ToList())
			action(item);
	}

	public static List<T> FindAll<T>(this IEnumerable<T> source, Func<T, bool> match)
	{
		return source.Where(match).ToList();
	}

	/// <summary>
	/// Keeps the first element of each key, in order.
	/// </summary>
	public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
	{
		var seen = new HashSet<TKey>();
		return source.Where(item => seen.Add(key(item)));
	}

	/// <summary>
	/// The value under key, stored first as a new TValue when missing.
	/// </summary>
	public static TValue TryGetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
	{
		TValue value;
		if (!dictionary.TryGetValue(key, out value))
			dictionary[key] = value = new TValue();
		return value;
	}

	public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
	{
		TValue value;
		return dictionary.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static string LinearList<T>(this IEnumerable<T> source, Func<T, string> func)
	{
		return GameplayGenerator.LinearList(source, func);
	}

	/// <summary>
	/// True when the two sequences share at least one element.
	/// </summary>
	public static bool IsIntersect<T>(this IEnumerable<T> source, IEnumerable<T> other)
	{
		return source.Intersect(other).Any();
	}

	/// <summary>
	/// True when every element of items is in the source.
	/// </summary>
	public static bool ContainsRange<T>(this IEnumerable<T> source, IEnumerable<T> items)
	{
		return !items.Except(source).Any();
	}

	/// <summary>
	/// Up to count different elements in random order, drawn with the engine's shared generator.
	/// </summary>
	public static T[] GetRandomArray<T>(this List<T> source, int count)
	{
		return source.OrderBy(item => UnityEngine.Random.value).Take(count).ToArray();
	}
}

public static class ArrayExtensions
{
	public static T Find<T>(this T[] array, Predicate<T> match)
	{
		return Array.Find(array, match);
	}

	public static T[] FindAll<T>(this T[] array, Predicate<T> match)
	{
		return Array.FindAll(array, match);
	}

	public static void ForEach<T>(this T[] array, Action<T> action)
	{
		Array.ForEach(array, action);
	}

	public static int FindIndex<T>(this T[] array, Predicate<T> match)
	{
		return Array.FindIndex(array, match);
	}
}

public static class ValueExtensions
{
	public static double ClampToZero(this double value)
	{
		return MathfExt.ClampToZero(value);
	}

	public static double MoveTowards(this double current, double target, double maxDelta)
	{
		return MathfExt.MoveTowards(current, target, maxDelta);
	}

	/// <summary>
	/// Seconds since 1970-01-01 as a UTC time.
	/// </summary>
	public static DateTime ToDateTimeFromUnixTimestamp(this long timestamp)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);
	}

	/// <summary>
	/// The key translated into the current language.
	/// </summary>
	public static string T(this string key)
	{
		return LC.T(key);
	}

	public static string ToBase64String(this byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}
}

public static class UnityExtensions
{
	/// <summary>
	/// The z part of the 3D cross product, positive when b turns left from a.
	/// </summary>
	public static float Cross(this Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	/// <summary>
	/// The point at angle degrees on the ellipse with these radii around center.
	/// </summary>
	public static Vector2 GetPointOnCircle(this Vector2 center, float angle, float radiusX, float radiusY)
	{
		return center + new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad) * radiusX, Mathf.Sin(angle * Mathf.Deg2Rad) * radiusY);
	}

	public static Vector2 ToVector2(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	/// <summary>
	/// Distance from the point to the line the ray runs along.
	/// </summary>
	public static float Distance(this Vector3 point, Ray ray)
	{
		return Vector3.Cross(ray.direction.normalized, point - ray.origin).magnitude;
	}

	public static bool IsOnNavMesh(this Vector3 point)
	{
		NavMeshHit hit;
		return NavMesh.SamplePosition(point, out hit, 0.1f, NavMesh.AllAreas);
	}

	public static T CastTo<T>(this Component component) where T : Component
	{
		return (T)component;
	}

	public static RectTransform GetRectTransform(this Transform transform)
	{
		return (RectTransform)transform;
	}

	/// <summary>
	/// Adds a component of the same type with the settable properties of source copied, those
	/// declared below Component (a BoxCollider gets center, size, isTrigger and so on).
	/// </summary>
	public static T AddComponent<T>(this GameObject gameObject, T source) where T : Component
	{
		var component = gameObject.AddComponent<T>();
		foreach (var property in typeof(T).GetProperties())
		{
			if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 &&
				property.DeclaringType.IsSubclassOf(typeof(Component)))
				property.SetValue(component, property.GetValue(source, null), null);
		}
		return component;
	}

	public static bool IsDone(this WWW www)
	{
		return www.isDone;
	}

	/// <summary>
	/// A coroutine that ends when the download is done.
	/// </summary>
	public static IEnumerator Wait(this WWW www)
	{
		while (!www.isDone)
			yield return null;
	}

	/// <summary>
	/// Fades every UI graphic and every renderer colour under the object, inactive ones included.
	/// </summary>
	public static void DOFade(this GameObject target, float endValue, float duration)
	{
		foreach (var graphic in target.GetComponentsInChildren<Graphic>(true))
			graphic.DOFade(endValue, duration);

		foreach (var renderer in target.GetComponentsInChildren<Renderer>(true))
			foreach (var material in renderer.materials)
				if (material.HasProperty("_Color"))
					material.DOFade(endValue, "_Color", duration);
	}
}
