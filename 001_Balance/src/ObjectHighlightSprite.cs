/*
 * Gives sprite objects hover feedback in one of three modes, picked by which fields are set. With
 * a highlight sprite, it swaps the sprite. With only a renderer, it tints that renderer with the
 * selection glow. With neither, it tints every child sprite renderer except the icon. Off undoes
 * the same mode. An optional icon shows on hover unless disableIcon is set.
 */
using UnityEngine;

/// <summary>
/// This class changes GameObject`s sprite or color to Selection environmental or by highlight sprite  Balance Asset
/// </summary>
public class ObjectHighlightSprite : ObjectHighlight
{
    private Color startcolor;
    private Sprite startSprite;

    public bool disableIcon { get; set; }
    [SerializeField]
    private SpriteRenderer render;
    [SerializeField]
    private Sprite hightlightSprite;

    private GameObject _hightlightIcon;
    public GameObject hightlightIcon
    {
        get
        {
            return _hightlightIcon;
        }

        // Destroys any previous icon, then parents the new one here, one unit above this object's
        // origin, hidden until hover.
        set
        {
            if (_hightlightIcon != null)
            {
                Destroy(_hightlightIcon);
                _hightlightIcon = value;
            }
            if (value != null)
            {
                _hightlightIcon = value;
                _hightlightIcon.SetParent(transform);
                _hightlightIcon.transform.localPosition = new Vector3(0f, 1f, 0f);
                _hightlightIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Initial sprite initialization 
    /// </summary>
    public override void Init()
    {
        // The renderer is only looked up when a highlight sprite is set; otherwise a null renderer
        // selects the child-renderer mode, which also covers this object's own renderer.
        if (hightlightSprite != null && render == null)
            render = GetComponent<SpriteRenderer>();

        if (render != null)
            startSprite = render.sprite; //Initial sprite;
    }

    protected override void OnHighlightOn()
    {
        base.OnHighlightOn();

        if (_hightlightIcon != null)
            _hightlightIcon.SetActive(!disableIcon);

        if (hightlightSprite != null && render != null)
            render.sprite = hightlightSprite;
        else if (render != null)
        {
            // Captured on every highlight, so off restores the color from just before the latest
            // highlight.
            startcolor = render.color; // Initial Sprite color
            render.color = B.gameSettings.visual.selection.SelectionGlow;
        }
        else
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();
            if (renderers.Length > 0)
            {
                // Only the first renderer's color is kept, and OnHighlightOff gives every tinted
                // renderer this one color.
                startcolor = renderers[0].color; // Initial multisprite main is top parent
                foreach (var r in renderers)
                {
                    if (r.gameObject == _hightlightIcon)
                        continue;

                    r.color = B.gameSettings.visual.selection.SelectionGlow;
                }
            }
        }
    }

    /// <summary>
    /// Return to initial state if object not highlighted now.
    /// </summary>
    protected override void OnHighlightOff()
    {
        base.OnHighlightOff();

        if (_hightlightIcon != null)
            _hightlightIcon.SetActive(false);

        // Same branch order as OnHighlightOn, so the mode chosen there is the one undone here.
        if (hightlightSprite != null && render != null)
            render.sprite = startSprite;
        else if (render != null)
            render.color = startcolor;
        else
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();
            if (renderers.Length > 0)
            {
                foreach (var r in renderers)
                {
                    if (r.gameObject == _hightlightIcon)
                        continue;

                    r.color = startcolor;
                }
            }
        }
    }
}
