/*
 * Reports loading errors before the asset bundles are available. The error window comes from
 * Resources and sits under the GameApplication object, and the routine waits until the player
 * confirms. A fatal error quits the application after the confirmation; a retryable one returns
 * so the caller can try again.
 */
using System.Collections;
using UnityEngine;

public static class LoadingManager
{
	private const string kErrorWindowPrefab = "LoadingErrorWindow";

	public static IEnumerator ShowLoadingErrorMessageBox(string message, string confirmText, bool quitOnConfirm = true)
	{
		var window = Object.Instantiate(Resources.Load<LoadingErrorWindow>(kErrorWindowPrefab));
		window.gameObject.SetParent(SingletonPrefabObj<GameApplication>.Instance.gameObject);
		window.messageText.text = message;
		window.confirmBtnText.text = confirmText;

		var confirmed = false;
		window.confirmAction += () => confirmed = true;
		while (!confirmed)
			yield return null;

		if (quitOnConfirm)
			Application.Quit();
	}
}
