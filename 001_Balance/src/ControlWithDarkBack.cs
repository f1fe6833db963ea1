/*
 * Gives a window a dimmed background that sits behind its content and closes the window when
 * clicked. Awake loads the background prefab from UISettings, or from Resources when settings are
 * absent. It instantiates the background and moves it under BackgroundDarkParent as the first
 * sibling. DoClose returns the background to the parent it had just before that move and makes a
 * click on it close the Control there. When there was no such parent, DoClose destroys the
 * background instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ControlWithDarkBack : ControlWithBackButtonHandler
{
	private Transform prevParent;
	private BackgroundDark background;

	/// <summary>
	/// Null when the balance singleton or its UISettings is missing, which sends Awake to the
	/// Resources fallback.
	/// </summary>
	protected static Balance.UISettings uiSettings
	{
		get
		{
			if (SingletonComponent<GameBalanceSingletones>.Instance == null)
				return null;

			if (SingletonComponent<GameBalanceSingletones>.Instance.UISettings == null)
				return null;

			return SingletonComponent<GameBalanceSingletones>.Instance.UISettings;
		}
	}

	protected virtual Transform BackgroundDarkParent
	{
		get { return transform; }
	}

	protected override void Awake()
	{
		base.Awake();

		if (!background)
		{
			BackgroundDark backgroundPrefab = uiSettings != null ? uiSettings.background.asset : Resources.Load("backgroundDark") as BackgroundDark;

			if (!backgroundPrefab)
			{
				LogModule<LogModuleConfigs.UISystem>.w("Can't load background prefab");
				return;
			}

			background = Scene.Instantiate<BackgroundDark>(backgroundPrefab);
			background.SetParent(null);
		}

		prevParent = background.transform.parent;
		background.transform.SetParent(BackgroundDarkParent, false);
		background.transform.SetAsFirstSibling();

		SetBackgroundAsCloseButton(transform);
	}

	protected override void DoClose()
	{
		if (prevParent)
		{
			if (background)
			{
				background.transform.SetParent(prevParent, false);
				background.transform.SetAsFirstSibling();

				SetBackgroundAsCloseButton(prevParent);
			}
		}
		else
		{
			if (background)
				DestroyImmediate(background.gameObject);

			background = null;
		}

		base.DoClose();
	}

	private void SetBackgroundAsCloseButton(Transform parent)
	{
		Button backgroundButton = background.GetComponent<Button>();
		if (backgroundButton)
		{
			backgroundButton.onClick.RemoveAllListeners();
			// The lambda calls OnBackButton at click time, so a subclass override decides what
			// closing means.
			backgroundButton.onClick.AddListener(() => OnBackButton(parent)());
			backgroundButton.interactable = true;
		}
		else
		{
			LogModule<LogModuleConfigs.UISystem>.e("Can't get BackgroundDark.Button");
		}
	}

	protected virtual Action OnBackButton(Transform parent)
	{
		return () => parent.GetComponent<Control>().Close();
	}
}
