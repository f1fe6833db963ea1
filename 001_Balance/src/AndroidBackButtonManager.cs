/*
 * Sends the Android back button (Escape) to the newest open handler first; a handler that returns
 * true stops the search. Disable and Enable calls nest, so the button works again only after every
 * disable is matched. Other platforms handle Escape in InputController.
 */
using System.Collections.Generic;
using UnityEngine;

public class AndroidBackButtonManager : SingletonComponent<AndroidBackButtonManager>
{
	private static readonly List<IBackButtonHandler> handlers = new List<IBackButtonHandler>();

	private int disableCount;

	public static void AddHandler(IBackButtonHandler handler)
	{
		// Re-adding moves the handler to the top.
		handlers.Remove(handler);
		handlers.Add(handler);
	}

	public static void RemoveHandler(IBackButtonHandler handler)
	{
		handlers.Remove(handler);
	}

	public void EnableBackButton()
	{
		disableCount--;
	}

	public void DisableBackButton()
	{
		disableCount++;
	}

	protected override void AwakeSingleton()
	{
	}

	private void Update()
	{
		if (disableCount > 0 || GameApplication.Platform != Platform.Android || !Input.GetKeyDown(KeyCode.Escape))
			return;

		for (int i = handlers.Count - 1; i >= 0; i--)
		{
			if (handlers[i].OnBackButton())
				break;
		}
	}
}
