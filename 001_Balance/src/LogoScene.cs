/*
 * Plays the startup splash screens once per application run and then reveals NextScene. Awake
 * hides every splash and starts the chain. Each splash fades in, its OnFinish callback schedules
 * FadeOutScreen, and that schedules ShowNextScreen by name, unless the splash waits for input in
 * Update. After the last splash, a first launch opens the brightness menu, whose close callback
 * runs Close; otherwise Close runs at once, switching the music and destroying this object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FullInspector;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogoScene : BaseBehavior
{
    public class SplashSettings
    {
        public GameObject Splash;
        public bool Disabled;
        public bool NextByClickOnly;
        public bool Mute;

        public float FadeInTime = 1f;
        public bool FadeOut = true;
        [InspectorShowIf(nameof(FadeOut))]
        public float FadeOutTime = 1f;
        public bool Skipable = true;

        public virtual void OnFinish(Action action)
        {
            if (action != null) action();
        }

        [InspectorButton]
        public void Activate()
        {
            if (Splash)
            {
                var parent = Splash.GetComponentInParent<LogoScene>();
                if (parent)
                    foreach (var splash in parent.Splashes)
                        if (splash.Splash) splash.Splash.SetActive(splash.Splash == Splash);
            }
        }
    }

    public class SplashSettingsMovie : SplashSettings
    {
        /// <summary>
        /// Hands the callback to the movie's end event when a MovieTexturePlayOnEnable is present,
        /// replacing older listeners; otherwise calls it at once.
        /// </summary>
        public override void OnFinish(Action action)
        {
            if (action == null) return;

            var moviePlayer = Splash.GetComponent<MovieTexturePlayOnEnable>();
            if (moviePlayer)
            {
                moviePlayer.OnMovieEnd.RemoveAllListeners();
                moviePlayer.OnMovieEnd.AddListener(() => { action(); });
            }
            else
                action();
        }
    }

    [SerializeField]
    GameObject NextScene;

    [SerializeField]
    List<SplashSettings> Splashes;

    [SerializeField]
    BrightnessMenu BrightnessSettings;

    [SerializeField]
    AudioClip changeMusic;

    /// <summary>
    /// Being static, this flag outlives scene loads, so any LogoScene created later in the run
    /// destroys itself in Awake before touching anything.
    /// </summary>
    static bool Shown;

    int CurrentScreen = -1;

    void Awake()
    {
        if (Shown)
        {
            DestroyImmediate(gameObject);
            return;
        }
        Shown = true;
        // Stays hidden until Close activates it.
        NextScene.SetActive(false);

        foreach (var s in Splashes)
        {
            if (s.Splash == null) continue;
            s.Splash.DOFade(0f, 0f);
            s.Splash.SetActive(false);
        }

        Splashes.RemoveAll(s => s.Disabled || s.Splash == null);

        ShowNextScreen();
    }

    public void ShowNextScreen()
    {
        // Clears every pending Invoke on this object, so skipping by input drops the skipped
        // splash's scheduled FadeOutScreen or ShowNextScreen.
        this.CancelInvoke();
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
            Splashes[CurrentScreen].Splash.SetActive(false);

        CurrentScreen++;
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
        {
            if (SingletonComponent<MusicManager>.Instance != null)
                SingletonComponent<MusicManager>.Instance.Mute = Splashes[CurrentScreen].Mute;
            Splashes[CurrentScreen].Splash.SetActive(true);
            FadeIn();

            var time = Splashes[CurrentScreen].FadeInTime;
            Splashes[CurrentScreen].OnFinish(() => { Invoke("FadeOutScreen", time); });
        }
        // Only the advance past the last splash gets here; after it CurrentScreen equals Count, so
        // Update stops reacting to input.
        if (CurrentScreen == Splashes.Count)
        {
            if (PlayerProfile.FirstLaunch)
            {
                var go = Instantiate(BrightnessSettings);
                // Close is passed in as a callback, so NextScene stays hidden until the brightness
                // menu reports that it has closed.
                go.onClose = Close;
            }
            else
            {
                Close();
            }
        }
    }

    void Close()
    {
        NextScene.SetActive(true);

        if (SingletonComponent<MusicManager>.Instance != null)
        {
            SingletonComponent<MusicManager>.Instance.SetActionMusic(changeMusic);
            SingletonComponent<MusicManager>.Instance.PlayActionMusic(true, true);
        }

        Destroy(gameObject);
    }

    private void FadeIn()
    {
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
            Splashes[CurrentScreen].Splash.DOFade(1f, Splashes[CurrentScreen].FadeInTime);
    }

    private void FadeOutScreen()
    {
        if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
        {
            if (Splashes[CurrentScreen].FadeOut)
                Splashes[CurrentScreen].Splash.DOFade(0f, Splashes[CurrentScreen].FadeOutTime);
            // Automatic advance is held back only for click-only splashes that are also skippable;
            // the wait is FadeOutTime either way, even when FadeOut is off.
            if (!Splashes[CurrentScreen].NextByClickOnly || !Splashes[CurrentScreen].Skipable)
                Invoke("ShowNextScreen", Splashes[CurrentScreen].FadeOutTime);
        }
    }

    void Update()
    {
        // Any key press or a left or right click skips a skippable splash.
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (CurrentScreen >= 0 && CurrentScreen < Splashes.Count)
                if (Splashes[CurrentScreen].Skipable)
                    ShowNextScreen();
        }
    }
}
