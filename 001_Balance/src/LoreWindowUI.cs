/*
 * Modal lore window that registers itself with GamePanel as the current window while open and
 * clears that registration on close.
 */
using UnityEngine;

public class LoreWindowUI : ControlModal 
{
    public bool moveToMainMenuAtClose;
    /// <summary>
    /// Static flag set in Awake and cleared in OnDestroy.
    /// </summary>
    public static bool justClicked;

    protected override void Awake()
    {
        base.Awake();

        SceneObj<GamePanel>.SceneInstance.loreWindow = this;
        SceneObj<GamePanel>.SceneInstance.CurrentWindow = this;

        // Taken off the Android back-button handlers; Escape in Update closes it instead.
        AndroidBackButtonManager.RemoveHandler(this);

        justClicked = true;

        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.loreWindowAppears);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            DoClose();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        justClicked = false;
    }

    /// <summary>
    /// Plays the close sound, unpauses the game and clears both GamePanel references before the
    /// base close runs.
    /// </summary>
    protected override void DoClose()
    {
        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.loreWindowClose);

        SceneObj<GamePanel>.SceneInstance.Pause(false);
        SceneObj<GamePanel>.SceneInstance.loreWindow = null;
        SceneObj<GamePanel>.SceneInstance.CurrentWindow = null;

        base.DoClose();

        // close all pass throw task open/close lore windows + fast -> open/close lore window in dialog tutorial
        if (moveToMainMenuAtClose)
        {
            // The transition runs on GamePanel, so it does not depend on this closing window.
            GameSessionControllersAggregator.ClearWorld();
            SceneObj<GamePanel>.SceneInstance.StartCoroutine(GameOverUI.TransitionToMainMenu(B.gameSettings.resourcesSettings.prefabs.ZoneTransitionBlizzard, false, 2f));
        }
    }
}
