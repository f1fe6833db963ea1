/*
 * Modal window with confirm and cancel buttons. Init copies a MessageBox parameter object into the
 * labels and actions. A system message is moved under the GameApplication object with sorting
 * order 1000. OnYes and OnNo close the window and then run their action, while the DoClose
 * override decides what a close from elsewhere means.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class WindowYesNo : ControlModal
{
    private const int kSystemMessageSortingOrder = 1000;
	public Text headerText;
	public Text messageText;
	public Text confirmBtnText;
	public Text cancelBtnText;
	public Button confirmBtn;
	public Button cancelBtn;

	[HideInInspector]
	public bool closeIsNotCancel = false;

    private bool systemMessage = false;

	private Action m_confirmAction;
	private Action m_cancelAction;

	public event Action confirmAction
	{
		add { lock (this){ m_confirmAction += value; } }
		remove { lock (this){ m_confirmAction -= value;} }
	}

	public event Action cancelAction
	{
		add { lock (this){ m_cancelAction += value; } }
		remove { lock (this){ m_cancelAction -= value;} }
	}

	public void Init(MessageBox.YesNo p)
    {
        // The swap changes the caller's parameter object itself, so reusing that object flips the
        // buttons back.
        if (p.swapButtons)
        {
            ObjectExtensions.Swap (ref p.confirmBtnText, ref p.cancelBtnText);
            ObjectExtensions.Swap (ref p.confirmAction, ref p.cancelAction);
        }

        if (headerText != null) {
			headerText.text = p.headerText;
		}

		if (messageText != null) {
			messageText.text = p.messageText;
		}

		if (confirmBtnText != null) {
			confirmBtnText.text = p.confirmBtnText;
		}

		if (cancelBtnText != null) {
			cancelBtnText.text = p.cancelBtnText;
		}

        if (p.systemMessage)
        {
            gameObject.SetParent (SingletonPrefabObj<GameApplication>.Instance.gameObject);
            gameObject.GetComponent<Canvas> ().sortingOrder = kSystemMessageSortingOrder;
        }
        systemMessage = p.systemMessage;

        m_confirmAction = p.confirmAction;
		m_cancelAction = p.cancelAction;

		closeIsNotCancel = p.closeIsNotCancel;
    }

    public void Init(MessageBox.Ok p)
    {
        if (headerText != null) {
            headerText.text = p.headerText;
        }

        if (messageText != null) {
            messageText.text = p.messageText;
        }

        if (confirmBtnText != null) {
            confirmBtnText.text = p.okBtnText;
        }

        if (p.systemMessage)
        {
            gameObject.SetParent (SingletonPrefabObj<GameApplication>.Instance.gameObject);
            gameObject.GetComponent<Canvas> ().sortingOrder = kSystemMessageSortingOrder;
        }
        systemMessage = p.systemMessage;

        // Init with an Ok leaves the cancel action and closeIsNotCancel as they were.
        m_confirmAction = p.okAction;
    }

	public virtual void OnYes()
	{
        // Calls the base close directly, skipping this class's override so the action runs once.
        base.DoClose();
		if (m_confirmAction != null) m_confirmAction();
	}

    public virtual void OnNo()
	{
        base.DoClose();
		if (m_cancelAction != null) m_cancelAction();
    }

	/// <summary>
	/// Order matters. With closeIsNotCancel the window just closes, and otherwise a system message
	/// ignores the request. Otherwise the close counts as cancel when a cancel button exists and as
	/// confirm when it does not, so a back press on an OK window runs okAction.
	/// </summary>
	protected override void DoClose ()
	{
		if (closeIsNotCancel)
		{
			base.DoClose ();
			return;
		}

		if (systemMessage)
		{	
			return;
		}

		if (cancelBtn) {
			OnNo ();
		} else {
			OnYes ();
		}
	}
}
