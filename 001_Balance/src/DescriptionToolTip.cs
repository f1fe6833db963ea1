/*
 * Shows a text tooltip for a UI element or a scene object. It opens on hover after a delay, on
 * click, or through FailAction, and it hides on pointer exit, after a timer, or on the next mouse
 * click. Start looks for an ObjectHighlight child, and if one exists its highlight and click
 * callbacks drive the tooltip instead of the UI pointer events. Appear builds the tooltip instance
 * on first use through Refresh, closes whichever tooltip the static activeTooltip holds, fills in
 * the text and places it by the chosen anchor plus Offset. Disappear clears that static slot and
 * deactivates the instance and its optional line, and OnDestroy destroys both and removes the
 * subscriptions.
 */
using DG.Tweening;
using FullInspector;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DescriptionToolTip : BaseBehavior,
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    /// <summary>
    /// Over waits AppearTime while the pointer stays on the element, Click shows on pointer down or
    /// on a highlighter click, and FailAction shows only when FailAction() is called.
    /// </summary>
    private enum ActivationType
    {
        Over, Click, FailAction
    }

    private enum AnchorType
    {
        Cursor, Object, Center
    }

    /// <summary>
    /// Exit hides on pointer exit, Time schedules Disappear after HideAfterTime, and Click hides on
    /// the next InputController mouse click.
    /// </summary>
    private enum HideType
    {
        Exit, Time, Click
    }

    public enum PivotHorizontalType
    {
        Left, Center, Right
    }

    public enum PivotVerticalType
    {
        Down, Center, Up
    }

    /// <summary>
    /// Shared by all instances so that only one tooltip is on screen at a time; Appear hides the
    /// previous holder before claiming the slot.
    /// </summary>
    private static DescriptionToolTip activeTooltip;

    #region Fields
    /// <summary>
    /// Created by Refresh on the first Appear and reused afterwards; it stays null until then.
    /// </summary>
    private GameObject descrition;
    private Text descriptionText;

    private ObjectHighlight highlighter;

    /// <summary>
    /// Viewport coordinates used only by Center anchoring; the default (0.5, 0.9) is horizontally
    /// centred near the top of the screen.
    /// </summary>
    [InspectorShowIf("customScreenCenter")]
    [SerializeField]
    private Vector2 screenCenter = new Vector2(0.5f, 0.9f);

    /// <summary>
    /// A value of zero or below falls back to the global MaxCharsInTooltipString.
    /// </summary>
    [SerializeField]
    private int maxCharsTooltipString;
    [SerializeField]
    private ActivationType activationType;
    [SerializeField]
    private AnchorType anchorType;
    [SerializeField]
    private HideType hideType;
    [SerializeField]
    private PivotHorizontalType HorizontalPivotType;
    [SerializeField]
    private PivotVerticalType VerticalPivotType;

    /// <summary>
    /// Holds a localization key; when it is null or empty, localizedText is shown as given.
    /// </summary>
    [SerializeField]
    private string text;
    private string localizedText = string.Empty;
    [SerializeField]
    private bool customScreenCenter;
    [SerializeField]
    private bool customTooltip;
    [SerializeField]
    [InspectorShowIf("customTooltip")]
    private GameObject tooltipPrefab;
    [SerializeField]
    private bool customOffset;
    [SerializeField]
    [InspectorShowIf("customOffset")]
    private Vector2 offset;
    [SerializeField]
    [InspectorHideIf("customOffset")]
    private bool big;

    /// <summary>
    /// The connecting line is created only when both linePrefab and lineTarget are set.
    /// </summary>
    [SerializeField]
    private LineToParent linePrefab;
    [SerializeField]
    private RectTransform lineTarget;
    private LineToParent lineInstance;

    /// <summary>
    /// определяет с чем связан данный тултип - с объектом или просто частью GUI
    /// </summary>
    private bool isProp;
    /// <summary>
    /// Cleared on exit so that a pending DelayedAppear stops before showing.
    /// </summary>
    private bool isMouseOver;
    #endregion

    #region Functions
    private bool IsDescriptionActive
    {
        get { return descrition != null && descrition.activeInHierarchy; }
    }

    public Vector3 Offset
    {
        get 
        {
            // Each component divides the screen size. For example, offset (10, 0) on a
            // 1920-pixel-wide screen gives x = 192 and y = 0, and a zero component yields 0
            // instead of a division.
            if (customOffset)
                return new Vector3(offset.x != 0 ? Screen.width/offset.x : 0, offset.y != 0 ? Screen.height / offset.y : 0, 0);
            // Without a custom offset, only Cursor anchoring is shifted, and Object and Center
            // anchoring sit exactly on their anchor point.
            if (anchorType == AnchorType.Cursor)
                return B.gameSettings.visual.tooltip.CursorOffset;
            return Vector2.zero; 
        }
    }

    public string Text 
    {
        get
        {
            // A key is translated through LC.T, otherwise the raw string is used, and either one
            // is wrapped at the per-tooltip or global character limit.
            return (string.IsNullOrEmpty(text) ? localizedText : LC.T(text))
                .WrapStringByLength(maxCharsTooltipString <= 0 ? 
                    B.gameSettings.visual.tooltip.MaxCharsInTooltipString : maxCharsTooltipString);
        }
        set
        {
            localizedText = value;
            // Clearing the key makes the getter return the assigned string rather than a
            // translation.
            text = null;
        }
    }

    public string TextLocalizationKey 
    {
        get { return text; }
        set { text = value; }
    }

    private void Refresh()
    {
        // Builds the instance once; later calls find it already set and do nothing.
        if (descrition == null)
        {
            GameObject sourcePrefab = big ? B.res.prefabs.InFrameTextBig.asset : B.res.prefabs.InFrameText.asset;
            if (customTooltip)
                sourcePrefab = tooltipPrefab;

            descrition = Instantiate(sourcePrefab);
            descriptionText = descrition.GetComponentInChildren<Text>();
            SceneObj<GamePanel>.SceneInstance.SetTooltipParent(descrition);

            if (linePrefab != null && lineTarget != null)
            {
                lineInstance = Instantiate(linePrefab);

                lineInstance.SetParent(descrition);

                lineInstance.target = lineTarget;
                // The line ends at the target's edge: half its width times its lossy z scale.
                lineInstance.radius = (lineTarget.rect.width * lineTarget.transform.lossyScale.z) / 2f;
                lineInstance.selfRadius = 0f;

                StartCoroutine(DrawLine());
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame so that the first Image's rect height reflects its laid-out
    /// size, then lowers it by half that height.
    /// </summary>
    private IEnumerator DrawLine()
    {
        yield return new WaitForEndOfFrame();

        Image image = descrition.GetComponentInChildren<Image>();

        RectTransform r = (RectTransform)image.gameObject.transform;

        image.gameObject.transform.localPosition = new Vector3(
            image.gameObject.transform.localPosition.x,
            image.gameObject.transform.localPosition.y - r.rect.height / 2,
            image.gameObject.transform.localPosition.z
            );
    }

    #region Callbacks
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Tooltips on scene objects ignore UI pointer events; their highlighter callbacks call the
        // enter and exit handlers directly.
        if (!isProp)
            OnPointerEnterCallback();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isProp)
            OnPointerExitCallback();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (activationType == ActivationType.Click)
            Appear();
    }

    private void OnPointerEnterCallback()
    {
        isMouseOver = true;
        if (activationType == ActivationType.Over)
            StartCoroutine(DelayedAppear());
    }

    private IEnumerator DelayedAppear()
    {
        // Uses unscaled time so that the delay still elapses while the game is paused. The pointer
        // is checked after every frame, and leaving early ends the coroutine without showing
        // anything.
        for (var time = 0f; time < B.gameSettings.visual.tooltip.AppearTime; time += Time.unscaledDeltaTime)
        {
            yield return null; 
            if (!isMouseOver)
                yield break;
        }
        Appear();
    }

    private void OnPointerExitCallback()
    {
        isMouseOver = false;
        // Exit hide type always hides here, and hover activation also hides when the tooltip has
        // not become visible yet.
        if (hideType == HideType.Exit || (activationType == ActivationType.Over && !IsDescriptionActive))
            Disappear();
    }
    #endregion

    private void Start()
    {
        CheckProp();
    }

    /// <summary>
    /// Sets each pivot axis on its own, then zeroes localPosition so the rect sits on its parent's
    /// origin. For example, Right and Up give pivot (1, 1), which puts the rect's top-right corner
    /// at the tooltip root.
    /// </summary>
    public static void SetPivot(RectTransform rect, PivotHorizontalType h, PivotVerticalType v)
    {
        switch (h)
        {
            case PivotHorizontalType.Left:
                rect.pivot = new Vector2(0, rect.pivot.y);
                break;
            case PivotHorizontalType.Center:
                rect.pivot = new Vector2(.5f, rect.pivot.y);
                break;
            case PivotHorizontalType.Right:
                rect.pivot = new Vector2(1, rect.pivot.y);
                break;
            default:
                break;
        }
        switch (v)
        {
            case PivotVerticalType.Down:
                rect.pivot = new Vector2(rect.pivot.x, 0);
                break;
            case PivotVerticalType.Center:
                rect.pivot = new Vector2(rect.pivot.x, .5f);
                break;
            case PivotVerticalType.Up:
                rect.pivot = new Vector2(rect.pivot.x, 1f);
                break;
            default:
                break;
        }
        rect.localPosition = Vector3.zero;
    }


    private void Appear()
    {
        // Also runs when this same tooltip is reopened, which hides it before it is shown again.
        if (activeTooltip != null)
            activeTooltip.Disappear();

        activeTooltip = this;
        Refresh();
        // Cancels a pending timed hide so that reopening restarts the HideAfterTime countdown.
        CancelInvoke("Disappear");
        // Moving the instance to the last sibling draws it above the other children of the tooltip
        // parent.
        descrition.transform.SetAsLastSibling();
        descrition.SetActive(true);
        descriptionText.text = Text;
        if (lineInstance != null)
            lineInstance.SetActive(true);

        // The pivot is applied to child 0, so the prefab must keep its visible panel as its first
        // child.
        SetPivot((RectTransform)descrition.transform.GetChild(0), HorizontalPivotType, VerticalPivotType);

        if (anchorType == AnchorType.Object)
        {
            // For scene objects, the highlighter's world position is projected to screen space;
            // for UI elements, the element's own position is already in screen space.
            var anchor = isProp ? Camera.main.WorldToScreenPoint(highlighter.transform.position) : transform.position;
            descrition.transform.position = anchor + Offset;
        }
        else if (anchorType == AnchorType.Cursor)
        {
            descrition.transform.position = InputController.MouseScreenPos + Offset;
        }
        else if (anchorType == AnchorType.Center)
        {
            descrition.transform.position = Camera.main.ViewportToScreenPoint(screenCenter) + Offset;
        }

        if (hideType == HideType.Time)
        {
            Invoke("Disappear", B.gameSettings.visual.tooltip.HideAfterTime);
        }
        if (hideType == HideType.Click)
        {
            // Re-subscribed on every show, keeping a single handler attached.
            InputController.OnMouseClicked -= Disappear;
            InputController.OnMouseClicked += Disappear;
        }
    }

    private void FailAction()
    {
        if (activationType == ActivationType.FailAction)
            Appear();
    }

    private void OnDisable()
    {
        // Hides the tooltip so it does not stay on screen after its owner is disabled.
        Disappear();
    }

    private void OnDestroy()
    {
        // Unity's object check treats already destroyed objects as false, so these guards skip
        // them.
        if (descrition)
            Destroy(descrition);

        if (lineInstance)
            Destroy(lineInstance);

        // Removes exactly the handlers CheckProp added, using the same Click condition.
        if (isProp)
        {
            highlighter.HightLightOnCallback -= OnPointerEnterCallback;
            highlighter.HightLightOffCallback -= OnPointerExitCallback;
            if (activationType == ActivationType.Click)
                highlighter.OnClickCallback -= Appear;
        }
        if (hideType == HideType.Click)
            InputController.OnMouseClicked -= Disappear;
    }

    private void Disappear()
    {
        if (activeTooltip == this)
            activeTooltip = null;

        CancelInvoke("Appear");
        if (descrition)
            descrition.SetActive(false);

        if (lineInstance)
            lineInstance.SetActive(false);
    }

    private void CheckProp()
    {
        // Passing true includes inactive children, so a disabled highlighter still marks this
        // tooltip as belonging to a scene object.
        highlighter = GetComponentInChildren<ObjectHighlight>(true);
        isProp = highlighter != null;

        if (isProp)
        {
            highlighter.HightLightOnCallback += OnPointerEnterCallback;
            highlighter.HightLightOffCallback += OnPointerExitCallback;
            if (activationType == ActivationType.Click)
                highlighter.OnClickCallback += Appear;
        }
    }
    #endregion
}
