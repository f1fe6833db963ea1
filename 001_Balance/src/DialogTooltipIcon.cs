/*
 * A dialog bubble that also shows a hero's name and full-length icon. It can be mirrored so that
 * it sits against the right edge instead of the left.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogTooltipIcon : DialogTooltip
{
    #region Fields
    [SerializeField]
    private Text heroName;
    [SerializeField]
    private Image heroIcon;
    [SerializeField]
    private VerticalLayoutGroup layout;

    private Balance.CharacterDescription description;
    #endregion

    #region Functions
    public Balance.CharacterDescription Description
    {
        get { return description; }
        set
        {
            description = value;
            heroName.text = value.Caption;
            heroIcon.sprite = value.fullLengthIcon.asset;
        }
    }

    /// <summary>
    /// Anchors the bubble and the icon's parent to the right edge, negates their x offsets, mirrors
    /// the icon horizontally and swaps the layout's left and right padding. For example, an x
    /// offset of 40 from the left edge becomes -40 from the right edge.
    /// </summary>
    public void Flip()
    {
        var rect = (RectTransform)transform;
        var pos = rect.anchoredPosition;
        rect.anchorMin = Vector2.right;
        rect.anchorMax = Vector2.right;
        rect.pivot = Vector2.right;
        pos.x = -pos.x;
        rect.anchoredPosition = pos;
        
        var iconRect = (RectTransform)heroIcon.transform.parent;
        var iconPos = iconRect.anchoredPosition;
        iconRect.anchorMin = Vector2.right;
        iconRect.anchorMax = Vector2.right;
        iconPos.x = -iconPos.x;
        iconRect.anchoredPosition = iconPos;
        heroIcon.transform.localScale = new Vector3(-1, 1, 1);

        var padding = layout.padding;
        var temp = padding.left;
        padding.left = padding.right;
        padding.right = temp;
        layout.padding = padding;
    }
    #endregion
}
