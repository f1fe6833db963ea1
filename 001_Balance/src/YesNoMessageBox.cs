/*
 * Shows a yes/no box loaded from Resources, sets localization keys on its texts and hides any
 * button whose key is empty. A click on either button, or Escape, plays the click sound, passes
 * true or false to the stored callback and destroys the box.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class YesNoMessageBox: MonoBehaviour
{
	[SerializeField] private TranslateText yesText;
	[SerializeField] private TranslateText noText;
	[SerializeField] private TranslateText messageText;
	[SerializeField] private Image background;
	private Action<bool> callback;

	public static YesNoMessageBox Show(string messageId, string yesId, string noId, GameObject parent, Action<bool> callback, bool withBackground = false)
	{
		YesNoMessageBox msgBox = ((GameObject)GameObject.Instantiate(Resources.Load(@"YesNoMessageBox"))).GetComponent<YesNoMessageBox>();
		msgBox.messageText.LocalizationKey = messageId;

		if (yesId.IsEmpty())
		{
			// The button is the text's parent, so hiding it removes the whole button.
			msgBox.yesText.gameObject.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			msgBox.yesText.LocalizationKey = yesId;
		}

		if (noId.IsEmpty())
		{
			msgBox.noText.gameObject.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			msgBox.noText.LocalizationKey = noId;
		}
		
		msgBox.callback = callback;
		msgBox.SetParent(parent);
		msgBox.transform.localPosition = Vector3.zero;
		msgBox.background.gameObject.SetActive(withBackground);
		
		return msgBox;
	}

	/// <summary>
	/// Wraps the two actions into one bool callback; a null action is skipped, so either may be
	/// omitted.
	/// </summary>
	public static YesNoMessageBox Show(string messageId, string yesId, string noId, GameObject parent, Action yesAction, Action noAction, bool withBackground = false)
	{
		Action<bool> callback = (r) =>
		{
			if (r)
			{
                if (yesAction != null) yesAction();
			}
			else
			{
                if (noAction != null) noAction();
			}
		};

		return Show(messageId, yesId, noId, parent, callback, withBackground);

	}
	
	public void YesClick()
	{
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		// The callback is called unchecked, so the bool overload needs a non-null one.
		callback(true);
		Destroy(gameObject);
	}

	public void NoClick()
	{
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		callback(false);
		Destroy(gameObject);
	}

    void Update()
    {
        // Escape counts as No even when the No button is hidden.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            NoClick();
        }
    }
}
