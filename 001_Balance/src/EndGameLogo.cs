/*
 * Runs the end-of-game sequence. Awake tears down the world, mutes sound, disables input and hides
 * every splash, then ShowNextScreen steps through the remaining splashes one at a time. Each shown
 * splash fades in, and its OnFinish callback schedules FadeOutScreen, which in turn schedules the
 * next ShowNextScreen. The whole chain is driven by Invoke calls that use method names as strings,
 * so those names must stay in step with the methods. Releasing Escape or a mouse button in Update
 * skips a skippable splash; after the last splash the credits prefab is spawned, and once that
 * object is destroyed Close loads the main menu.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FullInspector;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndGameLogo : BaseBehavior
{
    public class SplashSettings
    {
        public GameObject Splash;
        public bool Disabled;
        public bool DisableOnFinish;
        [InspectorShowIf(nameof(DisableOnFinish))]
        public bool DisableDellay;
        [InspectorShowIf(nameof(DisableDellay))]
        public float DisableDellayTime;
        public bool NextByClickOnly;
        public bool Mute;
        public bool ParallelWithDelay;
        [InspectorShowIf(nameof(ParallelWithDelay))]
        public float AppearDelayTime = 0f;

        public float FadeInTime = 1f;
        public bool FadeOut = true;
        public float FadeOutTime = 1f;
        public bool Skipable = true;

        /// <summary>
        /// Runs the callback at once; a subclass can delay it until its own content has finished.
        /// </summary>
        public virtual void OnFinish(Action action)
        {
            if (action != null) action();
        }

        /// <summary>
        /// Inspector helper that finds the owning EndGameLogo above the splash object, activates
        /// this splash and deactivates every other splash in that list that has an object.
        /// </summary>
        [InspectorButton]
        public void Activate()
        {
            if (Splash)
            {
                var parent = Splash.GetComponentInParent<EndGameLogo>();
                if (parent)
                    foreach (var splash in parent.Splashes)
                        if (splash.Splash) splash.Splash.SetActive(splash.Splash == Splash);
            }
        }
    }

    public class SplashSettingsMovie : SplashSettings
    {
        /// <summary>
        /// Ties the callback to the movie's end event when the splash has a
        /// MovieTexturePlayOnEnable; without one it behaves like the base class.
        /// </summary>
        public override void OnFinish(Action action)
        {
            if (action == null) return;

            var moviePlayer = Splash.GetComponent<MovieTexturePlayOnEnable>();
            if (moviePlayer)
            {
                // Earlier listeners are cleared so that a splash shown again does not also fire an
                // older callback.
                moviePlayer.OnMovieEnd.RemoveAllListeners();
                moviePlayer.OnMovieEnd.AddListener(() => { action(); });
            }
            else
                action();
        }
    }

    [SerializeField]
    GameObject creditsPrefab = null;
    [SerializeField]
    private GameObject UIImage = null;
    [SerializeField]
    private GameObject UIMovie = null;
    [SerializeField]
    private GameObject UIText = null;
    [SerializeField]
    private GameObject splashAfterCredits = null;

    [SerializeField]
    List<SplashSettings> Splashes = null;

    GameObject credits = null;

    bool shownCredits = false;

    bool AwakeLogo = false;

    /// <summary>
    /// Index into Splashes of the screen on display: -1 before the first screen, and equal to
    /// Splashes.Count once the credits start.
    /// </summary>
    int CurrentScreen = -1;
    /// <summary>
    /// DisableSplash reads this index when it runs, not when it is scheduled.
    /// </summary>
    int CurrentScreenDellay = -1;
    void Awake()
    {
        GameSessionControllersAggregator.ClearWorld();
        var heroMarker = FindObjectOfType<HeroDestinationMarker>();
        if (heroMarker != null)
            heroMarker.SetActive(false);

        AwakeLogo = false;

        // This reads the first entry before disabled entries are filtered out, so the UI hides
        // after that entry's FadeInTime.
        Invoke("HideUiInterface", Splashes[0].FadeInTime);
        SceneObj<GamePanel>.SceneInstance.MuteGameSounds(true, 0);
        SingletonComponent<MusicManager>.Instance.Mute = true;
        var input = FindObjectOfType<InputController>();
        if (input)
        {
            input.enabled = false;
            LogModule<LogModuleConfigs.Global>.i("Disable InputController");
        }

        foreach (var s in Splashes)
        {
            if (s.Splash == null) continue;
            // Alpha goes to zero with zero duration, so each splash starts transparent and FadeIn
            // later tweens it up to 1.
            s.Splash.DOFade(0f, 0f);
            s.Splash.SetActive(false);
        }

        // Removal comes after the reset loop, so disabled splashes are still hidden but are never
        // shown.
        Splashes.RemoveAll(s => s.Disabled || s.Splash == null);

        ShowNextScreen();
    }
    public void HideUiInterface()
    {
        // The soft god mode switched on here stays on until Close clears it.
        GetComponentInParent<HighlightingSystem.HighlightingRenderer>().enabled = false;
        B.gameSettings.cheats.softGodMode = true;
        SceneObj<GamePanel>.SceneInstance.HideUiInterface();
    }

    public void DisableSplash()
    {
        Splashes[CurrentScreenDellay].Splash.SetActive(false);
    }

    public void ShowNextScreen()
    {
        // The first call, from Awake, skips this block. Every later call cancels pending fades and
        // timed advances, so a click skip does not lead to a second advance, and it also restores
        // the UI sorting orders and turns off character camera effects.
        if (AwakeLogo)
        {
            this.CancelInvoke("FadeOutScreen");
            this.CancelInvoke("ShowNextScreen");
            UIMovie.SetActive(true);
            UIImage.GetComponent<Canvas>().sortingOrder = 0;
            UIText.GetComponent<Canvas>().sortingOrder = 0;
            var characterList = R.game.world.squad.Characters;
            if (characterList != null)
            {
                foreach (CharacterEntity character in characterList)
                {
                    character.cameraEffect.Enable = false;
                }
            }
        }
        else
        {
            AwakeLogo = true;
        }

        // Handles the outgoing screen: it stays visible unless DisableOnFinish is set, and with
        // DisableDellay it is hidden only after DisableDellayTime, so it can overlap the next
        // screen.
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
        {
            if (Splashes[CurrentScreen].DisableOnFinish)
            {
                if (Splashes[CurrentScreen].DisableDellay)
                {
                    CurrentScreenDellay = CurrentScreen;
                    Invoke("DisableSplash", Splashes[CurrentScreen].DisableDellayTime);
                }
                else
                {
                    Splashes[CurrentScreen].Splash.SetActive(false);
                }
            }
        }
        CurrentScreen++;
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
        {
            Splashes[CurrentScreen].Splash.SetActive(true);
            FadeIn();

            var time = Splashes[CurrentScreen].FadeInTime;
            // For a movie splash the FadeInTime wait starts when the movie ends; otherwise it
            // starts just as the fade-in does, so with FadeInTime 1 the fade-out begins as soon as
            // full opacity is reached.
            Splashes[CurrentScreen].OnFinish(() => { Invoke("FadeOutScreen", time); });
        }

        // Reached on the advance past the last splash.
        if (CurrentScreen == Splashes.Count)
            ShowCredits();

        // When the next splash is parallel, its appearance is scheduled now, AppearDelayTime
        // seconds after this one starts. When that call fires it cancels this screen's
        // FadeOutScreen if that is still pending.
        if (CurrentScreen + 1 < Splashes.Count)
        {
            if (Splashes[CurrentScreen + 1].ParallelWithDelay)
            {
                Invoke("ShowNextScreen", Splashes[CurrentScreen + 1].AppearDelayTime);
            }
        }
    }

    void Close()
    {
        // Lifts the god mode set in HideUiInterface and brings game sounds back over 1 second
        // before the main menu loads.
        B.gameSettings.cheats.softGodMode = false;
        SceneObj<GamePanel>.SceneInstance.MuteGameSounds(false, 1f);
        Destroy(gameObject, 2f);
        SceneManager.LoadScene("MainMenuScene");
    }

    private void FadeIn()
    {
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
            Splashes[CurrentScreen].Splash.DOFade(1f, Splashes[CurrentScreen].FadeInTime);
    }

    private void FadeOutScreen()
    {
        // FadeOutTime is also the wait before the next screen, even when FadeOut is off.
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
        {
            if (Splashes[CurrentScreen].FadeOut)
                Splashes[CurrentScreen].Splash.DOFade(0f, Splashes[CurrentScreen].FadeOutTime);
            // Waits for a click only when the screen is both click-only and skippable; a
            // click-only screen that cannot be skipped still advances on its own, because Update
            // would never move past it.
            if (!Splashes[CurrentScreen].NextByClickOnly || !Splashes[CurrentScreen].Skipable)
                Invoke("ShowNextScreen", Splashes[CurrentScreen].FadeOutTime);
        }
    }

    void ShowCredits()
    {
        if (UIText != null)
        {
            UIText.SetActive(false);
        }
        if (splashAfterCredits != null)
        {
            splashAfterCredits.SetActive(true);
        }
        // Update watches this instance; its destruction ends the sequence.
        credits = Instantiate(creditsPrefab);
        SingletonComponent<MusicManager>.Instance.Mute = false;
        GameObject music2 = GameObject.Find("Music2");
        if (music2 != null)
        {
            // Turning the object off and on again reruns its disable and enable callbacks.
            music2.SetActive(false);
            music2.SetActive(true);
        }
        shownCredits = true;
    }

    void Update()
    {
        // Releasing Escape or either mouse button advances only a skippable splash, and is ignored
        // once the credits are up.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
        {
            if (!shownCredits)
            {
                if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
                    if (Splashes[CurrentScreen].Skipable)
                        ShowNextScreen();
            }
        }

        // Unity's equality check treats a destroyed object as null, so this fires once the credits
        // instance has been destroyed.
        if (shownCredits && credits == null)
        {
            Close();
        }
    }
}
