/*
 * Shows a tooltip while the pointer hovers this UI element. On enter it instantiates tooltipPrefab
 * under the nearest ancestor Canvas, sets its pivot and text, and reveals it after delay seconds.
 * On exit or disable it hides and destroys it. The text is the localized localizationKey when set,
 * otherwise textKey, wrapped using the configured maximum character count. Each frame the instance
 * follows attachTo, if set, and its local rotation is reset.
 */
using System.Collections;
using Balance;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UniversalTooltip : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject tooltipPrefab;

    [SerializeField]
    private float delay;
    [SerializeField]
    private GameObject attachTo;
    [SerializeField]
    private DescriptionToolTip.PivotHorizontalType horizontal;
    [SerializeField]
    private DescriptionToolTip.PivotVerticalType vertical;

    [HideInInspector]
    public string textKey;
    public string localizationKey;

    private GameObject instance;
    private Text instanceText;

    private Coroutine showCoroutine;

    /// <summary>
    /// Walks up the parents and returns the first GameObject with a Canvas, this one included, or
    /// null when none has one.
    /// </summary>
    private GameObject GetRootCanvas(GameObject go)
    {
        if (go.GetComponent<Canvas>() != null)
        {
            return go;
        }

        if (go.transform.parent == null)
        {
            return null;
        }

        return GetRootCanvas(go.transform.parent.gameObject);
    }

    private void CreateInstance(DescriptionToolTip.PivotHorizontalType h, DescriptionToolTip.PivotVerticalType v)
    {
        instance = GameObject.Instantiate(tooltipPrefab) as GameObject;
        var root = GetRootCanvas(gameObject);
        instance.transform.SetParent(root);

        DescriptionToolTip.SetPivot(instance.transform as RectTransform, h, v);

        instance.transform.SetAsLastSibling();

        instanceText = instance.GetComponentInChildren<Text>();

        // Stays hidden until ShowTooltip's delay has elapsed.
        instance.gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(localizationKey))
        {
            // The translation overwrites textKey, so later hovers reuse it even if localizationKey
            // is cleared.
            textKey = LC.T(localizationKey);
        }

        instanceText.text = textKey.WrapStringByLength(Balance.SingletonBalanceObject<GameSettings>.Instance.visual.tooltip.MaxCharsInTooltipString, false);
  
        showCoroutine = StartCoroutine(ShowTooltip(true));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Skips only when both keys are exactly empty strings; a null in either one does not count
        // as empty here.
        if (textKey == string.Empty && localizationKey == string.Empty)
        {
            return;
        }

        CreateInstance(horizontal, vertical);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (instance == null)
        {
            return;
        }

        // Deactivated first because Destroy only takes effect at the end of the frame.
        instance.gameObject.SetActive(false);

        // Stopping the pending reveal keeps it from touching the destroyed instance.
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
            showCoroutine = null;
        }
        Destroy(instance);
    }

    private IEnumerator ShowTooltip(bool show)
    {
        yield return new WaitForSeconds(delay);
        instance.gameObject.SetActive(show);
    }

    private void UpdatePosition()
    {
        if (instance == null)
        {
            return;
        }

        if (attachTo != null)
        {
            instance.transform.position = attachTo.transform.position;
        }
        // Zeroed every frame so the tooltip stays unrotated relative to its parent canvas.
        instance.transform.localEulerAngles = Vector3.zero;
    }

    private void OnDisable()
    {
        // Tears down any open tooltip; OnPointerExit never reads its event data, so null is fine.
        OnPointerExit(null);
    }

    private void Update()
    {
        UpdatePosition();
    }
}
