/*
 * Shows the world map as a modal window. It pauses the game while the map is open, except in the
 * tutorial, and registers the map as the panel's current window. The close button, the back button
 * and DoClose all call GamePanel.ShowMap, so any path that closes the map goes through the same
 * panel call.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapWindow : ControlModal
{
    [SerializeField]
    Text mapCaption;

    protected override void Awake()
    {
        base.Awake();
        mapCaption.text = LC.T("MapTitle");
    }

    public void EnableMapWindow(bool enable)
    {
        gameObject.SetActive(enable);

        if (enable)
        {
            if (!MainMenuScene.TutorialSelected)
            {
                // Pause and unpause are both skipped in the tutorial, so the tutorial's pause
                // state is never changed here.
                GamePanel.SceneInstance.Pause(true);
            }

            GamePanel.SceneInstance.CurrentWindow = GamePanel.SceneInstance.mapWindow;
        }
        else
        {
            if (!MainMenuScene.TutorialSelected)
            {
                GamePanel.SceneInstance.Pause(false);
            }

            GamePanel.SceneInstance.CurrentWindow = null;
        }
    }

    protected override void DoClose()
    {
        // The click sound is played only on this close path, not on the button or back-key paths.
        SoundManager.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
        OnCloseButton();
    }

    public void OnCloseButton()
    {
        GamePanel.SceneInstance.ShowMap();
    }

    protected override System.Action OnBackButton(Transform parent)
    {
        return OnCloseButton;

    }

    public override bool OnBackButton()
    {
        OnCloseButton();
        return true;
    }
}
