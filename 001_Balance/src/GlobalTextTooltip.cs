using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Balance;

public class GlobalTextTooltip : MonoBehaviour
{
    [SerializeField]
    protected Text textDescription;
    [SerializeField]
    protected float waitTime;
    [SerializeField]
    protected float fadeDuration;
    
    static GlobalTextTooltip activeTooltip;

    void Awake()
    {
        // Puts this canvas on the current UI sorting layer so the tooltip draws over the open UI.
        ControlModal.SetCurrentUISortingLayer(GetComponent<Canvas>(), null);
    }

    void Start()
    {
        activeTooltip = this;
        // After waitTime the fade starts. The fade lasts fadeDuration, so a tooltip lives about
        // waitTime plus fadeDuration.
        this.StartCoroutineWithCompletion(waitTime, () => { StartCoroutine(DestroySelf()); });
    }

    IEnumerator DestroySelf()
    {
        float leftTime = fadeDuration;
        Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
        while (leftTime > 0)
        {
            leftTime -= Time.unscaledDeltaTime;
            foreach (Graphic image in graphics)
            {
                // Alpha drops linearly to zero. For example, with fadeDuration 2 and 0.5 seconds
                // left, alpha is 0.25. Unscaled time keeps the fade going while the game is paused.
                image.color = new Color(image.color.r, image.color.g, image.color.b, leftTime / fadeDuration);
            }
            yield return null;
        }
        activeTooltip = null;
        Destroy(gameObject);
    }
    
    void OnSceneDisable()
    {
        Destroy(gameObject);
    }

    public static void Show(string text)
    {
        text = text.WrapStringByLength(B.gameSettings.visual.tooltip.MaxCharsInTooltipString, false);
        // Showing the same wrapped text again keeps the current tooltip. Different text replaces
        // it, so only one tooltip is live at a time.
        if (activeTooltip && activeTooltip.gameObject)
        {
            if (activeTooltip.textDescription.text == text) return;
            Destroy(activeTooltip.gameObject);
        }
        var prefab = B.res.prefabs.GlobalTooltip;
        var tooltip = Scene.Instantiate(prefab);
        tooltip.textDescription.text = text;
    }
}
