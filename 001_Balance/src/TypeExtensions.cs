/*
 * Reflection helpers that classify Types.
 */
using System;

using UnityEngine;

public static class TypeExtensions
{
	public static bool IsStruct(this Type type)
	{
		// Accepts value types that are not primitives, enums or decimal: Vector3 passes, but int
		// and enums don't.
		return type.IsValueType && !type.IsPrimitive && !type.IsEnum && !(type == typeof(decimal));
	}

	public static bool IsComponent<T>() where T : UnityEngine.Object
	{
		return IsComponent(typeof(T));
	}

	public static bool IsComponent(this Type type)
	{
		return typeof(UnityEngine.Component).IsAssignableFrom(type);
	}
}
