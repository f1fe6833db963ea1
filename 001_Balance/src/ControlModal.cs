/*
 * Modal window. Every open modal joins a stack whose top shown window is CurrentModalControl, and
 * its canvas is sorted above the window under it by UISettings. Show opens a prefab, reusing a
 * hidden cached instance when one exists. Closing leaves the stack; a cached window is hidden for
 * the next Show instead of being destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlModal : ControlWithDarkBack
{
	private static readonly List<ControlModal> modalStack = new List<ControlModal>();
	private static readonly List<ControlModal> cache = new List<ControlModal>();

	public static ControlModal CurrentModalControl
	{
		get
		{
			// Destroyed windows compare equal to null and are dropped first.
			modalStack.RemoveAll(c => !c);
			// A window hidden by SetActive(false) rather than closed (the map) stays on the stack but
			// is not current.
			return modalStack.FindLast(c => c.gameObject.activeSelf);
		}
	}

	public static T Show<T>(T prefab) where T : ControlModal
	{
		cache.RemoveAll(c => !c);
		var cached = cache.Find(c => !c.gameObject.activeSelf && c.GetType() == prefab.GetType() && c.name.StartsWith(prefab.name));
		if (cached)
		{
			cached.Open();
			return (T)cached;
		}

		return Scene.Instantiate(prefab);
	}

	/// <summary>
	/// Puts the canvas on the current UI sorting layer, the order of the top modal window. With a
	/// control, the order UISettings gives that control above the current layer is used instead.
	/// </summary>
	public static void SetCurrentUISortingLayer(Canvas canvas, ControlModal control)
	{
		var current = CurrentModalControl;
		var currentCanvas = current && current != control ? current.GetComponent<Canvas>() : null;
		int currentOrder = currentCanvas ? currentCanvas.sortingOrder : (uiSettings != null ? uiSettings.startSortingLayerIndex : 0);

		canvas.sortingOrder = control != null && uiSettings != null ? uiSettings.GetSortingLayerIndex(control, currentOrder) : currentOrder;
	}

	/// <summary>
	/// Keeps the window for reuse by Show; an inactive one is hidden and leaves the stack now.
	/// </summary>
	public static void AddToCache(ControlModal control, bool active)
	{
		if (!cache.Contains(control))
			cache.Add(control);

		if (!active)
		{
			modalStack.Remove(control);
			AndroidBackButtonManager.RemoveHandler(control);
			control.gameObject.SetActive(false);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		PushOnStack();
	}

	public override void Open()
	{
		base.Open();
		PushOnStack();
	}

	protected override void DoClose()
	{
		modalStack.Remove(this);

		if (cache.Contains(this))
		{
			AndroidBackButtonManager.RemoveHandler(this);
			NotifyClosed();
			gameObject.SetActive(false);
			return;
		}

		base.DoClose();
	}

	protected override void OnDestroy()
	{
		modalStack.Remove(this);
		cache.Remove(this);
		base.OnDestroy();
	}

	private void PushOnStack()
	{
		if (modalStack.Contains(this))
			return;

		var canvas = GetComponent<Canvas>();
		if (canvas)
			SetCurrentUISortingLayer(canvas, this);

		modalStack.Add(this);
	}
}
