/*
 * Error window whose OnConfirm destroys it and then raises confirmAction; Unity defers the destroy
 * until the frame ends.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class LoadingErrorWindow : MonoBehaviour
{
    public Text messageText;
    public Text confirmBtnText;
    public Button confirmBtn;
    public event Action confirmAction;

    public void OnConfirm()
    {
        Destroy(gameObject);
        if (confirmAction != null) confirmAction();
    }
}
