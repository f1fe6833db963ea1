/*
 * Base of every UI window. Close runs the overridable DoClose, which raises onClose and destroys the
 * window; subclasses change what closing means. IsStarted turns true one frame after Awake, once
 * the window has been through its first frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class Control : MonoBehaviour
{
	public event Action onClose;

	public bool IsStarted { get; private set; }

	protected virtual void Awake()
	{
		StartCoroutine(MarkStarted());
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public void Close()
	{
		DoClose();
	}

	protected virtual void DoClose()
	{
		NotifyClosed();
		Destroy(gameObject);
	}

	protected void NotifyClosed()
	{
		if (onClose != null)
			onClose();
	}

	private IEnumerator MarkStarted()
	{
		yield return null;
		IsStarted = true;
	}
}
