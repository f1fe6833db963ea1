/*
 * Keeps a fading message log within the usable height of its vertical layout group. After each
 * print the first message's height is added to a running total and it starts fading; messages are
 * then removed from the list's last end until the total fits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeGameLog : IGameLog
{
	protected override void PutGraphicToHideArrow()
	{
		InputController.GraphicsToHideArrow.Add(base.GetComponentInChildren<Button>(true).targetGraphic);
	}

	protected override void Awake()
	{
		base.Awake();
		this.fadeTime = B.gameSettings.gameLogSettings.LogMessageFadeTime;
		VerticalLayoutGroup layoutGroup = base.GetComponentInChildren<VerticalLayoutGroup>();
		this.maxHeight = ((RectTransform)layoutGroup.transform).rect.height;
		// The usable height excludes the layout's top and bottom padding.
		this.maxHeight -= layoutGroup.padding.bottom + layoutGroup.padding.top;
		this.spacing = layoutGroup.spacing;
	}

	protected override void PostPrintCallback()
	{
		// Layout is forced first so the new message's rect reports its real height.
		Canvas.ForceUpdateCanvases();
		this.FillHeight();
	}

	private void OnEnable()
	{
		base.StartCoroutine(this.FillHeightOnEnable());
	}

	private void DestroyMessagesAtTop()
	{
		// Each removal gives back that message's height plus spacing. With maxHeight 100, spacing
		// 10 and 30-high messages, the third message brings the total to 120 and one is removed,
		// leaving 80.
		while (this.filledHeight > this.maxHeight && this.messages.Count > 0)
		{
			UnityEngine.GameObject gameObject = this.messages.Last.Value.gameObject;
			this.filledHeight -= ((RectTransform)gameObject.transform).rect.height + this.spacing;
			UnityEngine.Object.Destroy(gameObject);
			this.messages.RemoveLast();
		}
	}

	private void FillHeight()
	{
		UnityEngine.GameObject gameObject = this.messages.First.Value.gameObject;
		float height = ((RectTransform)gameObject.transform).rect.height;
		this.filledHeight += height + this.spacing;
		gameObject.DOFade(0f, this.fadeTime);
		this.DestroyMessagesAtTop();
	}

	private IEnumerator FillHeightOnEnable()
	{
		// Waits one frame so layout has run before the heights are read.
		yield return null;
		this.filledHeight = 0f;
		foreach (UnityEngine.UI.Button button in this.messages)
		{
			this.filledHeight += ((RectTransform)button.transform).rect.height + this.spacing;
		}
		this.DestroyMessagesAtTop();
		yield break;
	}

	private float filledHeight;

	private float fadeTime;

	private float maxHeight;

	private float spacing;
}
