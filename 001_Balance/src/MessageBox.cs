/*
 * Opens modal message windows from a parameter object. Each helper fills a YesNo or Ok with text,
 * button labels from LC.T with the keys yes, no and ok, and callbacks. Show then loads the
 * matching prefab from the ui_base asset bundle, opens it through ControlModal.Show and passes the
 * parameters to WindowYesNo.Init. The System variants set systemMessage, so the window moves under
 * the GameApplication object with a higher sorting order and ignores plain closes. The IEnumerator
 * variants wait until the window object is destroyed and can hand the window out through a Ref.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class MessageBox
{
	private const string kAssetBundleName = "ui_base";
	private const string kOkMessageBoxAsset = "Assets/ArtResources/BuiltIn/ui_/base/mb_ok.prefab";
	private const string kYesNoMessageBoxAsset = "Assets/ArtResources/BuiltIn/ui_/base/mb_yes_no.prefab";
	private const string kTextEditWindowAsset = "Assets/ArtResources/BuiltIn/ui_/base/window_text_edit.prefab";

    /// <summary> Shows the confirm user dialog </summary>
    /// <param name="text"> text </param>
    /// <param name="confirm"> Event for user agreement </param>
    /// <param name="cancel"> Event if the user does not agree </param>
    public static WindowYesNo ShowConfirmMessage(string text, Action confirm, Action cancel = null)
    {
        var yesNo = new YesNo
                    {
                        messageText = text,
                        confirmBtnText = LC.T("yes"),
                        cancelBtnText = LC.T("no"),
                        confirmAction = confirm,
                        cancelAction = cancel
                    };

		return Show(yesNo);
	}

    /// <summary> Shows the message to the user </summary>
    /// <param name="text"> text</param>
    /// <param name="confirm"> Event after the user receives a message</param>
    public static WindowYesNo ShowMessage(string text, Action confirm)
    {
        Ok yesNo = new Ok
        {
            messageText = text,
            okBtnText = LC.T ("ok"),
            okAction = confirm
        };

        return Show (yesNo);
    }

    /// <summary> Shows the message to the user </summary>
    /// <param name="text"> text</param>
    public static IEnumerator ShowMessage(string text, Ref<WindowYesNo> windowRef = null)
    {
        Ok yesNo = new Ok
        {
            messageText = text,
            okBtnText = LC.T ("ok"),
        };

        return ShowRoutine (yesNo, windowRef);
    }

    /// <summary> Shows the confirm user dialog </summary>
    /// <param name="text"> text </param>
    /// <param name="confirm"> Event for user agreement </param>
    /// <param name="cancel"> Event if the user does not agree </param>
    public static WindowYesNo ShowSystemConfirmMessage(string text, Action confirm, Action cancel = null)
    {
        var yesNo = new YesNo
        {
            messageText = text,
            confirmBtnText = LC.T("yes"),
            cancelBtnText = LC.T("no"),
            confirmAction = confirm,
            cancelAction = cancel,
            systemMessage = true
        };

        return Show(yesNo);
    }

    /// <summary> Shows the message to the user </summary>
    /// <param name="text"> text</param>
    /// <param name="confirm"> Event after the user receives a message</param>
    public static WindowYesNo ShowSystemMessage(string text, Action confirm)
    {
        Ok yesNo = new Ok
        {
            messageText = text,
            okBtnText = LC.T ("ok"),
            okAction = confirm,
            systemMessage = true
        };

        return Show(yesNo);
    }

    /// <summary> Shows the message to the user </summary>
    /// <param name="text"> text</param>
    public static IEnumerator ShowSystemMessage(string text, Ref<WindowYesNo> windowRef = null)
    {
        Ok yesNo = new Ok
        {
            messageText = text,
            okBtnText = LC.T ("ok"),
            systemMessage = true
        };

        return ShowRoutine(yesNo, windowRef);
    }

	public static WindowYesNo Show(YesNo p)
    {
        var prefab = AssetBundleAccessor.Instance.Load<WindowYesNo>(kAssetBundleName, kYesNoMessageBoxAsset);
        var window = ControlModal.Show(prefab);
		window.Init (p);
		return window;
    }

    public static WindowYesNo Show(Ok p)
    {
        var prefab = AssetBundleAccessor.Instance.Load<WindowYesNo>(kAssetBundleName, kOkMessageBoxAsset);
        var window = ControlModal.Show(prefab);
        window.Init (p);
        return window;
    }

    public static IEnumerator ShowRoutine(YesNo p, Ref<WindowYesNo> windowRef = null)
    {
        var w = Show(p);
        if (windowRef != null) windowRef.value = w;
        // Unity's null check turns false once the window is destroyed, which ends the routine.
        // While the window is open, the loop yields once per frame.
        while (w)
        {
            yield return null;
        }
    }

    public static IEnumerator ShowRoutine(Ok p, Ref<WindowYesNo> windowRef = null)
    {
        var w = Show(p);
		if (windowRef != null) windowRef.value = w;
        while (w)
        {
            yield return null;
        }
    }

	/// <summary>
	/// Init is not called, so the header, button labels and confirm action stay as in the prefab,
	/// and the entered text reaches the caller only through onTextConfirm.
	/// </summary>
	public static void ShowTextEditBox(string text, Action<string> confirm)
	{
		var prefab = AssetBundleAccessor.Instance.Load<WindowEditText>(kAssetBundleName, kTextEditWindowAsset);
		var window = ControlModal.Show(prefab);
		window.messageText.text = text;
		window.onTextConfirm += confirm;
	}

    /// <summary> Window parameters </summary>
    public class YesNo
    {
        public string headerText;
        public string messageText;
        public string confirmBtnText;
        public string cancelBtnText;
        /// <summary>
        /// Makes Init exchange both the labels and the actions of the two buttons.
        /// </summary>
        public bool swapButtons;
        /// <summary>
        /// Makes the window ignore closes that are not a button press, unless closeIsNotCancel is
        /// also set, and draw above normal windows.
        /// </summary>
        public bool systemMessage;
        /// <summary>
        /// Makes a close that is not a button press just close the window without running either
        /// action.
        /// </summary>
        public bool closeIsNotCancel;

        public Action confirmAction;
        public Action cancelAction;

        public WindowYesNo Show()
        {
            return MessageBox.Show(this);
        }
    }

    public class Ok
    {
        public string headerText;
        public string messageText;
        public string okBtnText;
        public bool systemMessage;

        /// <summary>
        /// Runs on OK, and also on a plain close when the window has no cancel button.
        /// </summary>
        public Action okAction;

        public WindowYesNo Show()
        {
            return MessageBox.Show(this);
        }
    }
}
