/*
 * Base for on-screen logs: each message printed through GamePanelLog becomes a cloned button
 * placed under content, clickable only when the message carries a callback. Subclasses react
 * through PostPrintCallback after each addition.
 */
using Balance;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Logs.Internal;

public abstract class IGameLog : MonoBehaviour
{
	[SerializeField] Button logMessage;
	[SerializeField] GameObject content;
	/// <summary>
	/// Newest message first, since Print uses AddFirst.
	/// </summary>
	protected LinkedList<Button> messages = new LinkedList<Button>();

	protected virtual void PutGraphicToHideArrow()
	{
		InputController.GraphicsToHideArrow.AddRange(GetComponentsInChildren<Graphic>(true));
	}

	protected virtual void Awake()
	{
		// Subscribes on Awake and unsubscribes in OnDestroy, so a destroyed log no longer receives
		// messages.
		Singleton<GamePanelLog>.Instance.OnPrintMessage += Print;
		PutGraphicToHideArrow();
	}

	void OnDestroy()
	{
		Singleton<GamePanelLog>.Instance.OnPrintMessage -= Print;
	}

	public virtual void Print(GameLogMessage msg)
	{
		var msgButton = Instantiate(logMessage);
		msgButton.SetParent(content);
		msgButton.interactable = msg.Callback != null;
		// Clears any listeners copied from the template so each clone runs only its own callback.
		msgButton.onClick.RemoveAllListeners();


		// Wraps the text at the configured maximum character count for log strings.
		msgButton.GetComponent<Text>().text = msg.Text.WrapStringByLength(SingletonBalanceObject<GameSettings>.Instance.visual.maxCharsInStringsForHieroglyphs.maxCharsInLogString, true);

		if (msgButton.interactable)
		{
			msgButton.onClick.AddListener(() => msg.Callback());
		}

		messages.AddFirst(msgButton);

		PostPrintCallback();
	}

	protected abstract void PostPrintCallback();
}
