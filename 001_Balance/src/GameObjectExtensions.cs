/*
 * Extension helpers that walk and modify Unity scene objects: building a slash-separated path from
 * the root, scaling by renderer bounds, reparenting, and pushing static, layer, sorting layer,
 * sorting order or active state through a hierarchy. The hierarchy-wide setters use
 * GetComponentsInChildren with inactive objects included, so the root and disabled descendants
 * change too. The last group tells a plain C# null reference apart from a Unity object that has
 * been destroyed, using Unity's overloaded equality.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System;

public static class GameObjectExtensions
{
	public static string GetHierarchyPath (this GameObject g)
	{
		// Null or destroyed objects yield an empty path.
		if (!g) {
			return string.Empty;
		}

		Stack<string> hierarchyStack = new Stack<string>();
		// The leaf is pushed first and each ancestor on top of it, so enumerating the stack yields
		// the root first, e.g. Root/Panel/Button.
		hierarchyStack.Push(g.name);

		while (g.transform.parent) {
			hierarchyStack.Push(g.transform.parent.gameObject.name);
			g = g.transform.parent.gameObject;
		}

		var hierarchyPath = new StringBuilder();
		bool isFirst = true;
		foreach (var obj in hierarchyStack) {
			if (isFirst) {
				isFirst = false;
			} else {
				hierarchyPath.Append("/");
			}
			hierarchyPath.Append(obj);
		}

		return hierarchyPath.ToString();
	}

	public static void FitByRenderBounds(this GameObject obj, float maxSize) {
		if (obj.GetComponent<Renderer>() != null) {
			var bounds = obj.GetComponent<Renderer>().bounds;
			// Renderer bounds are world-space and extents are half sizes, so the larger half-width
			// or half-height is scaled to maxSize: extents (2, 1) with maxSize 1 give factor 0.5.
			var objSize = Math.Max(bounds.extents.x, obj.GetComponent<Renderer>().bounds.extents.y);
			var factor = maxSize / objSize;
			obj.transform.localScale *= factor;
		}
	}

	public static GameObject GetGameObject(this UnityEngine.Object obj) {
		var comp = obj as Component;
		// A Component maps to its GameObject; anything else is cast to GameObject, which throws
		// for other Object types such as assets.
		return comp? comp.gameObject : (GameObject)obj;
	}

	// usefull for coroutines. obj.SetActive() can be called from many places simultaneously and cause unexpected result
	public static void SetActive(this Component obj, bool value) {
		obj.gameObject.SetActive(value);
	}

	public static void SetParent(this UnityEngine.Object obj, UnityEngine.Object parentObj) {
		var gameObj = obj.GetGameObject();
		// A null or destroyed parent gives a null transform, which moves the object to the scene
		// root.
		var parentGameObj = !parentObj? null : parentObj.GetGameObject();
		var parentTransform = !parentGameObj? null : parentGameObj.transform;
		var rectTransform = gameObj.GetComponent<RectTransform>();

		if (rectTransform) {
			// UI objects keep their local position, size and anchors under the new parent
			// (worldPositionStays false), while plain transforms keep their world position through
			// the parent setter.
			rectTransform.SetParent(parentTransform, false);
		} else {
			gameObj.transform.parent = parentTransform;
		}
	}

	public static void SetStaticRecursively(this GameObject go, bool isStatic) {
		go.isStatic = isStatic;
		for (int i = 0; i < go.transform.childCount; i++) {
			var child = go.transform.GetChild(i);
			SetStaticRecursively(child.gameObject, isStatic);
		}
	}

	public static void SetLayerRecursively(this GameObject go, string layerName) {
		var layer = LayerMask.NameToLayer(layerName);
		// Includes the root object and inactive descendants; an unknown layer name yields -1 from
		// NameToLayer.
		var children = go.GetComponentsInChildren<Transform>(true);
		foreach (var child in children) {
			child.gameObject.layer = layer;
		}
	}

	public static void SetLayerRecursively(this GameObject go, int layer) {
		var children = go.GetComponentsInChildren<Transform>(true);
		foreach (var child in children) {
			child.gameObject.layer = layer;
		}
	}

	public static void UpdateSortingLayer(this GameObject go, bool IsRaisedOnScreen) {
		// true selects the FullScreenEffect sorting layer, false the Default layer.
		var sortingLayer = IsRaisedOnScreen ? "FullScreenEffect" : "Default";
		UpdateSortingLayer(go, sortingLayer);
	}

	public static void UpdateSortingLayer(this GameObject go, string sortingLayerName) {
		// Only Canvas, SpriteRenderer and ParticleSystemRenderer components are touched, inactive
		// ones included; other renderer types keep their sorting layer.
		var children = go.GetComponentsInChildren<Canvas>(true);
		foreach (var child in children) {
			child.sortingLayerName = sortingLayerName;
		}

		var children2 = go.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (var child in children2) {
			child.sortingLayerName = sortingLayerName;
		}

		var children3 = go.GetComponentsInChildren<ParticleSystemRenderer>(true);
		foreach (var child in children3) {
			child.sortingLayerName = sortingLayerName;
		}
	}

	public static void UpdateSortingOrder(this GameObject go, int order) {
		// Every matching component gets the same order, so any relative ordering among them is
		// replaced.
		var children = go.GetComponentsInChildren<Canvas>(true);
		foreach (var child in children) {
			child.sortingOrder = order;
		}

		var children2 = go.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (var child in children2) {
			child.sortingOrder = order;
		}

		var children3 = go.GetComponentsInChildren<ParticleSystemRenderer>(true);
		foreach (var child in children3) {
			child.sortingOrder = order;
		}
	}

	public static void SetActiveChildren(this Transform transform, bool isActive) {
		// Enumerating a Transform yields only its direct children; the transform itself and deeper
		// descendants keep their own active flags.
		foreach (object child in transform) {
			if (child is Transform) {
				(child as Transform).gameObject.SetActive(isActive);
			}
		}
	}
	public static void SetActiveChildren(this GameObject obj, bool isActive) {
		obj.transform.SetActiveChildren(isActive);
	}

	public static bool IsNull(this UnityEngine.Object obj) {
		// Bypasses Unity's overloaded ==, so a destroyed object that is still referenced counts as
		// not null here, unlike IsDestroyed.
		return ReferenceEquals(obj, null);
	}

	public static bool IsDestroyed(this UnityEngine.Object obj) {
		// Unity's == treats both a null reference and a destroyed object as null.
		return obj == null;
	}

	public static bool Is<T>(this UnityEngine.Object obj) where T : UnityEngine.Object {
		return !obj.IsDestroyed() && obj is T;
	}

	public static T As<T>(this UnityEngine.Object obj) where T : UnityEngine.Object {
		return obj.IsDestroyed()? null : obj as T;
	}

	public static T QQ<T>(this T lhs, T rhs) where T : UnityEngine.Object {
		// Returns rhs when lhs is null or destroyed, like ?? but including Unity's destroyed
		// check, which the plain ?? operator does not apply.
		return lhs.IsDestroyed()? rhs : lhs;
	}

}
