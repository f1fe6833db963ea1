/*
 * DoShow resets progress, picks a background and brings the screen to the front. SetProgress moves
 * the percent text, the slider and an optional animator. Hide resumes the game's scheduler and
 * disables the component. OnDisable then deactivates the object after a configured number of
 * frames and enables the component again. While a ClickAction is set, a pointer press or any key
 * invokes it.
 */
using System.Collections;
using Balance;
using Logs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameLoadingScreen : LoadingScreen, IPointerDownHandler {

    // ********************************** FIELDS *********************************

    public Slider loadingSlider;
    public Text loadingText;

    public Text percentText;
    public string onLoadText = "Click_to_start";

    public Image background;

    [SerializeField]
    private int percentThreshold = 99;

    private Animator animator;

    public void OnPointerDown(PointerEventData eventData) {
        if (ClickAction != null)
            ClickAction();
    }

    void Update() {
        if (ClickAction != null && Input.anyKey) {
            ClickAction();
        }
    }

    protected override void AwakeUniqueObj() {
        animator = GetComponent<Animator>();
        if (animator == null)
            return;
        // At speed 0 the animator never advances by itself; SetProgress and Hide place it on a
        // frame directly.
        animator.speed = 0;
    }
    protected override void DoShow(Sprite backgroundImage = null) {
        currentProgress = 0f;
        SetProgress(0f);

        var images = imageList.images;
        // Random.Range with ints excludes the upper bound, so the index is always in range; an
        // empty image list would still throw.
        background.sprite = backgroundImage ?? images[Random.Range(0, images.Length)];

        loadingSlider.value = 0;
        gameObject.SetActive(true);
        ClickAction = null;
        // Being the last sibling makes the screen draw above the other UI under the same parent.
        transform.SetAsLastSibling();
    }

    private void OnDisable() {
        // With a delay of 0 the coroutine hides the object inside this call, because it reaches
        // SetActive before its first yield.
        StartCoroutine(HideGameObject(gameObject, SingletonBalanceObject<GameSettings>.Instance.delayFramesAfterClickOnLoadingScreen));
    }

    private IEnumerator HideGameObject(GameObject go, int frameCount) {
        while (frameCount != 0) {
            --frameCount;
            yield return null;
        }
        loadingText.text = string.Empty;
        go.SetActive(false);

        // The component is enabled only after the object is inactive, so Update stays off until
        // DoShow activates the object again.
        this.enabled = true;

        loadingSlider.value = 0;
    }

    protected override void Hide() {
        if (R.game != null) {
            // Continue is called repeatedly until the scheduler no longer reports stopped.
            while (R.game.scheduler.IsStopped()) {
                R.game.scheduler.Continue();
            }
        }

        this.enabled = false;

        if (R.game != null && R.game.Dungeon.justStarted) {
            LogModule<LogModuleConfigs.Global>.i("GAME STARTED");
            R.game.Dungeon.justStarted = false;
        }

        SingletonComponent<MusicManager>.Instance.PlayIdleMusic(false);

        if (animator == null)
            return;
        animator.Play("loading_progress", 0, 0);
        // Makes the animator evaluate the rewound state now rather than on its next update.
        animator.Update(Time.deltaTime);
        ClickAction = null;
    }

    protected override void SetLoadingText(string text) {
        loadingText.text = LC.T(text);
    }
    protected override void SetOnLoadText() {
        loadingText.text = LC.T(onLoadText);
    }

    public override void SetProgress(float progress) {
        currentProgress = progress;

        // The cast truncates, so 0.456 shows 45%; 1.0 or more shows percentThreshold.
        if (progress * 100 < 100)
            percentText.text = string.Empty + (int)(progress * 100) + "%";
        else
            percentText.text = percentThreshold + "%";

        loadingSlider.value = progress;

        if (animator == null)
            return;
        // A cross-fade of zero length jumps to the point of the clip given by progress, and speed
        // 0 holds it there.
        animator.CrossFade("loading_progress", 0, 0, progress);
    }

    protected override void ProgressComplete() {
        percentText.text = "100%";
        loadingSlider.value = 1;
    }

    protected override Coroutine FillSliderInTime(float time) {
        return StartCoroutine(FillSliderInTimeRoutine(time));
    }

    private IEnumerator FillSliderInTimeRoutine(float loadingZoneTime) {
        float dif = loadingZoneTime;
        while (dif >= 0 && this.isActiveAndEnabled) {
            // Progress rises as dif counts down. With a time of 1.5 and 0.5-second frames it shows
            // 0, 0.33, 0.67 and 1, then stops once dif falls below 0 or the screen is disabled.
            SetProgress(1 - dif / loadingZoneTime);
            yield return null;
            dif -= Time.deltaTime;
        }
    }
}
