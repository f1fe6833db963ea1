/*
 * A speech bubble that tracks a Character on screen, fades in after an optional delay, stays for
 * its lifetime, then fades out and destroys itself. Ctor must be called right after instantiation:
 * it makes the bubble transparent, sets the lifetime to include the fade, and starts a coroutine
 * that waits the delay and calls Show. Update counts time only while the bubble is visible, and
 * when the count reaches lifeTime it calls DestroySelf, which enforces MinDialogTime and schedules
 * Hide after the fade-out. The position is recomputed from Speaker in Start and in every Update.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class DialogTooltip : MonoBehaviour
{
    #region Fields
    [HideInInspector]
    [SerializeField]
    private float lifeTime;

    [SerializeField]
    [HideInInspector]
    private float fadeTime;
    [SerializeField]
    [HideInInspector]
    private float elapsedTime;

    [SerializeField]
    protected Text message;
    #endregion

    #region Functions

    protected virtual int MaxTextLength
    {
        get { return B.gameSettings.visual.tooltip.MaxCharsInDialogString; }
    }

    public Character Speaker { get; set; }

    public string Message 
    {
        get
        {
            return message.text;
        }
        set
        {
            message.text = value.WrapStringByLength(MaxTextLength);
        }
    }

    public float RemainTime
    {
        get { return lifeTime - elapsedTime; }
    }

    public bool IsVisible { get; private set; }

    public void Ctor(float lifeTime, float fadeTime, float deferedTime)
    {
        gameObject.DOFade(0, 0);
        // The fade-in time is added so that it does not eat into the readable time. For example, a
        // lifetime of 3 with a fade of 0.5 counts to 3.5 from Show.
        this.lifeTime = lifeTime + fadeTime;
        this.fadeTime = fadeTime;
        StartCoroutine(FadeCoroutine(deferedTime));
    }

    /// <summary>
    /// If called before MinDialogTime has passed, it sets lifeTime to that minimum and returns
    /// false, and Update calls it again once elapsed time reaches it. For example, with a minimum
    /// of 2 and 1 second elapsed, lifeTime becomes 2.
    /// </summary>
    public bool DestroySelf()
    {
        var minLifetime = B.gameSettings.visual.tooltip.MinDialogTime;
        if (elapsedTime < minLifetime)
        {
            lifeTime = minLifetime;
            return false;
        }

        // This guard keeps repeated calls from restarting the fade-out or scheduling Hide twice.
        if (!IsInvoking("Hide"))
        {
            gameObject.DOFade(0, fadeTime);
            Invoke("Hide", fadeTime);
        }
        return true;
    }

    private IEnumerator FadeCoroutine(float deferedTime)
    {
        // Turned 90 degrees about Y so the bubble is edge-on, and so unseen, until Show resets the
        // rotation.
        transform.localEulerAngles = Vector3.up * 90;
        // A delay of zero or less yields null, which still waits one frame before Show.
        yield return deferedTime > 0 ? new WaitForSeconds(deferedTime) : null;
        Show();
    }

    private void Show()
    {
        transform.localEulerAngles = Vector3.zero;
        IsVisible = true;
        gameObject.DOFade(1f, fadeTime);

        var appearSound = B.gameSettings.soundSettings.dialogAppearSound;
        if (appearSound != null && appearSound.clips.Count > 0)
            SingletonComponent<SoundManager>.Instance.PlaySound(appearSound);
    }
    private void Hide()
    {
        IsVisible = false;
        Destroy(gameObject);
    }

    private void Start()
    {
        if (Speaker != null)
            SetPosition();
    }

    private void Update()
    {
        // Time spent waiting for the deferred start is not counted, because the count starts only
        // once the bubble is visible.
        if (IsVisible && elapsedTime < lifeTime)
        {
            if ((elapsedTime += Time.deltaTime) >= lifeTime)
                DestroySelf();
        }
        if (Speaker != null)
            SetPosition();
    }

    protected virtual void SetPosition()
    {
        transform.position = Camera.main.WorldToScreenPoint(Speaker.transform.position + B.gameSettings.visual.tooltip.DialogOffset);
    }
    #endregion
}
