/*
 * Shows a short-lived pop-up with an item's icon and caption, or a bare icon, at a character and
 * again beside that character's drum icon. The static ShowTooltip methods instantiate prefabs, add
 * each instance to one of two static queues, then call a Ctor that builds one caption/icon row,
 * plays a sound, animates or blinks a panel button and starts AppearAnimation. That coroutine
 * waits until its instance heads its queue, fades and slides the row in, holds it, fades it out,
 * schedules destruction and dequeues it, so pop-ups of one kind play one after another.
 */
using Balance;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FindLootTooltip : MonoBehaviour
{
    [SerializeField] private RectTransform captionsContent;
    [SerializeField] private RectTransform imagesContent;
    /// <summary>
    /// Fade-in and slide time, total visible time counted from the start of the slide (the hold
    /// lasts lifeTime minus appearTime), and fade-out time, all in seconds.
    /// </summary>
    [SerializeField] private float appearTime;
    [SerializeField] private float lifeTime;
    [SerializeField] private float disappearTime;

    /// <summary>
    /// Slide distance; zero turns an axis off. With onDrumIcon the vertical value is used as is;
    /// otherwise each value divides the screen size, e.g. 1080 high / 20 = 54 pixels.
    /// </summary>
    [SerializeField] private float verticalMovePos;
    [SerializeField] private float horizontalMovePos;

    /// <summary>
    /// Added as is to a world position; for screen positions each nonzero component divides the
    /// screen size instead; with onDrumIcon it becomes the local position outright.
    /// </summary>
    [SerializeField] private Vector3 startOffset;

    [SerializeField] private bool onDrumIcon;
    /// <summary>
    /// Minimum scale, checked on x and y against the world scale every LateUpdate.
    /// </summary>
    [SerializeField] private Vector3 lowerScaleLimit;


    private Vector3 position;

    private Coroutine blinkCoroutine;

    /// <summary>
    /// Caption mapped to its icon; each Ctor adds one row, and both halves of each row fade
    /// together.
    /// </summary>
    private Dictionary<Text, Image> rows;

    private bool isScreenPos;

    /// <summary>
    /// Static queues shared by all instances: the show methods add an instance before its Ctor
    /// runs, and AppearAnimation proceeds only once that instance is first.
    /// </summary>
    private static List<FindLootTooltip> tooltipsNearCharacter = new List<FindLootTooltip>();
    private static List<FindLootTooltip> tooltipsNearDrum = new List<FindLootTooltip>();

    private CharacterIconControlUI drumIcon;

    private void SetPos(Vector3 position, bool isScreenPos = false)
    {
        this.isScreenPos = isScreenPos;
        if (isScreenPos)
        {
            // Example: startOffset.x = 10 on a 1920-wide screen shifts the point 192 pixels.
            position.x += startOffset.x != 0 ? Screen.width / startOffset.x : 0;
            position.y += startOffset.y != 0 ? Screen.height / startOffset.y : 0;

            this.position = position;
        }
        else
            this.position = position + startOffset;
    }

    private Text NewCaption(FramedLabel label, Text caption, ItemInstance item = null)
    {
        Text res;

        FramedLabel instCaption = null;

        if (label != null)
        {
            instCaption = Instantiate(label);
            res = instCaption.Label;

            instCaption.SetParent(captionsContent);
            instCaption.SetActive(true);
        }
        else
        {
            res = Instantiate(caption);

            res.SetParent(captionsContent);
            res.SetActive(true);
        }

        if (item != null)
            res.text = string.Format("{0} + {1}", item.item.Caption, item.Amount);
        else
            res.text = string.Empty;

        // Alpha is zeroed so the DOFade to 1 in AppearAnimation starts from invisible.
        res.color *= new Vector4(1f, 1f, 1f, 0f);

        return res;
    }

    private Image NewImage(Image image, Sprite sprite)
    {
        Image instImage = Instantiate(image);
        instImage.SetParent(imagesContent);

        // The sprite goes on the Image of the first child (or the clone itself) that carries an
        // Outline, not necessarily on the clone's root Image.
        Image res = instImage.GetComponentInChildren<Outline>(true).GetComponent<Image>();
        res.sprite = sprite;

        res.color *= new Vector4(1f, 1f, 1f, 0f);

        instImage.SetActive(true);

        return res;
    }

    public void Ctor(ItemInstance item, Vector3 position, Character character = null, bool isScreenPos = false)
    {
        // With onDrumIcon the passed position is ignored and startOffset is used as a local
        // position under the parent.
        if (onDrumIcon)
        {
            this.position = startOffset;
        }
        else
            SetPos(position, isScreenPos);

        if (character != null)
        {
            // Parents the pop-up under the matching drum icon at twice its scale; Update keeps
            // reapplying that scale each frame.
            drumIcon = SceneObj<GamePanel>.SceneInstance.Drum.Icons.Find(x => x.CurrentCharacter == character);
            transform.SetParent(drumIcon.transform);
            transform.localScale = drumIcon.transform.localScale * 2f;
            transform.SetAsFirstSibling();
        }

        var captionLabel = captionsContent.GetComponentInChildren<FramedLabel>(true);
        var captionSingle = captionsContent.GetComponentInChildren<Text>(true);
        var captionImage = imagesContent.GetComponentInChildren<Image>(true);

        rows = new Dictionary<Text, Image>();

        var text = NewCaption(captionLabel, captionSingle, item);
        rows.Add(text, NewImage(captionImage, item.item.Icon));


        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.newItemSound);


        StartCoroutine(AppearAnimation());

        if (blinkCoroutine != null)
            SceneObj<GamePanel>.SceneInstance.StopBlinking(blinkCoroutine);

        // Plays the animation on the tool window button or the inventory button, depending on
        // where the item is listed.
        if (item.ShowInToolsWin)
            StartCoroutine(AnimatorPlay(SceneObj<GamePanel>.SceneInstance.ToolWindowButton.gameObject));
        else
            StartCoroutine(AnimatorPlay(SceneObj<GamePanel>.SceneInstance.InventoryButton.gameObject));
    }

    private IEnumerator AnimatorPlay(GameObject obj)
    {
        RawImageAnimator animator = obj.GetComponentInChildren<RawImageAnimator>();
        animator.Play = true;
        // Waits for three completed animation cycles before stopping.
        yield return new WaitUntil(() => animator.Cycles >= 3);
        animator.Play = false;
    }

    /// <summary>
    /// Runs after Update, so this clamp overrides the drum-based scale whenever the world scale
    /// drops below the limit on x or y.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 cur = gameObject.transform.lossyScale;
        if (cur.x < lowerScaleLimit.x || gameObject.transform.lossyScale.y < lowerScaleLimit.y)
            gameObject.transform.localScale = lowerScaleLimit;
    }

    private void Update()
    {
        if(drumIcon != null)
            transform.localScale = drumIcon.transform.localScale * 2f;
    }

    public void Ctor(Sprite sprite, Vector3 position, Character character = null, bool isScreenPos = false)
    {
        if (onDrumIcon)
        {
            this.position = startOffset;
        }
        else
            SetPos(position, isScreenPos);

        if (character != null)
        {
            drumIcon = SceneObj<GamePanel>.SceneInstance.Drum.Icons.Find(x => x.CurrentCharacter == character);
            transform.SetParent(drumIcon.transform);
            transform.localScale = drumIcon.transform.localScale * 2f;
            transform.SetAsFirstSibling();
        }

        var captionLabel = captionsContent.GetComponentInChildren<FramedLabel>(true);
        var captionSingle = captionsContent.GetComponentInChildren<Text>(true);
        var captionImage = imagesContent.GetComponentInChildren<Image>(true);

        rows = new Dictionary<Text, Image>();

        var text = NewCaption(captionLabel, captionSingle);
        rows.Add(text, NewImage(captionImage, sprite));


        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.brokenToolSound);


        StartCoroutine(AppearAnimation());

        if (blinkCoroutine != null)
            SceneObj<GamePanel>.SceneInstance.StopBlinking(blinkCoroutine);

        // Keeps the handle so a later Ctor on this instance can stop this blinking before starting
        // another.
        blinkCoroutine = SceneObj<GamePanel>.SceneInstance.StartBlinking(new GameObject[] { SceneObj<GamePanel>.SceneInstance.ToolWindowButton.gameObject });
    }

    private IEnumerator AppearAnimation()
    {
        // An instance in neither queue skips the wait and plays at once.
        if (tooltipsNearCharacter.Contains(this))
        {
            while (tooltipsNearCharacter.Any() && tooltipsNearCharacter.First() != this)
                yield return null;
        }
        else if (tooltipsNearDrum.Contains(this))
        {
            while (tooltipsNearDrum.Any() && tooltipsNearDrum.First() != this)
                yield return null;
        }


        SetPosition();

        foreach (var row in rows)
        {
            row.Key.DOFade(1f, appearTime);
            row.Value.DOFade(1f, appearTime);
        }


        Vector3 pos1 = position;
        Vector3 pos2 = position;

        // Off the drum the slide is screen-relative: verticalMovePos = 20 on a 1080-high screen
        // moves 54 units up.
        if (Math.Abs(verticalMovePos) > 0)
            pos2 += new Vector3(0f, onDrumIcon ? verticalMovePos : Screen.height / verticalMovePos, 0f);

        if (Math.Abs(horizontalMovePos) > 0)
            pos2 += new Vector3(Screen.width / horizontalMovePos, 0f, 0f);

        float counter = 0;

        do
        {
            counter += Time.deltaTime;
            // Lerp clamps the ratio at 1, so the last frame lands exactly on pos2 even if counter
            // overshoots appearTime.
            position = Vector3.Lerp(pos1, pos2, counter / appearTime);

            SetPosition();
            yield return null;
        }
        while (counter < appearTime);

        counter = 0;
        // The do-while runs at least one frame even when lifeTime is not greater than appearTime.
        float waitTime = lifeTime - appearTime;
        do
        {
            counter += Time.deltaTime;

            SetPosition();
            yield return null;
        }
        while (counter < waitTime);

        foreach (var row in rows)
        {
            row.Key.DOFade(0f, disappearTime);
            row.Value.DOFade(0f, disappearTime);
        }

        // Destruction is deferred until the fade ends, but the dequeue below is immediate, so the
        // next queued pop-up starts while this one fades.
        Destroy(gameObject, disappearTime);

        if (tooltipsNearCharacter.Contains(this))
        {
            tooltipsNearCharacter.Remove(this);
        }
        else if (tooltipsNearDrum.Contains(this))
        {
            tooltipsNearDrum.Remove(this);
        }
    }

    private void OnDestroy()
    {
        // A pop-up gone before its turn ended (its scene unloaded) leaves its queue, or the pop-ups
        // after it would wait for it forever.
        tooltipsNearCharacter.Remove(this);
        tooltipsNearDrum.Remove(this);
    }

    private void SetPosition()
    {
        if (onDrumIcon)
        {
            transform.localPosition = position;
            return;
        }
        // World positions are projected through the main camera every frame, so the pop-up tracks
        // the character as the camera moves.
        transform.position = isScreenPos ? position : Camera.main.WorldToScreenPoint(position);
    }

    /// <summary>
    /// Finds the drum icon of the entity's character and returns its world position, leaving the
    /// pop-up as the first child of the game panel; Ctor then reparents it under that icon.
    /// </summary>
    private static Vector3 InitNearDrum(CharacterEntity entity, FindLootTooltip tooltip)
    {
        tooltip.SetParent(SceneObj<GamePanel>.SceneInstance.Drum);
        tooltip.position = Vector3.zero;

        var icon = SceneObj<GamePanel>.SceneInstance.Drum.Icons.Find(x => x.CurrentCharacter == entity.Instance);

        var pos = icon.transform.position;

        tooltip.SetParent(SceneObj<GamePanel>.SceneInstance);
        tooltip.transform.SetAsFirstSibling();

        return pos;
    }

    private static void ShowNearDrum(CharacterEntity entity, ItemInstance item)
    {
        var drumTooltip = Instantiate(B.gameSettings.resourcesSettings.prefabs.CharacterTooltip.asset);

        // Enqueued before Ctor so AppearAnimation finds it in the drum queue.
        tooltipsNearDrum.Add(drumTooltip);
        drumTooltip.Ctor(item, InitNearDrum(entity, drumTooltip), entity.Instance, true);
    }

    private static void ShowNearDrum(CharacterEntity entity, Sprite tooltipIcon)
    {
        var drumTooltip = Instantiate(B.gameSettings.resourcesSettings.prefabs.CharacterTooltip.asset);

        tooltipsNearDrum.Add(drumTooltip);
        drumTooltip.Ctor(tooltipIcon, InitNearDrum(entity, drumTooltip), entity.Instance, true);
    }

    /// <summary>
    /// Each item yields two pop-ups, one at the character and one at the drum, plus a log line.
    /// </summary>
    public static void ShowTooltip(CharacterEntity entity, IEnumerable<ItemInstance> items)
    {
        foreach (var item in items)
            ShowTooltip(entity, item);
    }

    public static FindLootTooltip ShowTooltip(CharacterEntity entity, ItemInstance item)
    {
        var tooltip = Instantiate(B.gameSettings.resourcesSettings.prefabs.FindLootTooltip.asset);
        tooltip.SetParent(SceneObj<GamePanel>.SceneInstance);

        // A world position; Ctor is called without isScreenPos, so SetPosition projects it each
        // frame.
        var pos = entity.Instance.transform.position;

        tooltipsNearCharacter.Add(tooltip);
        tooltip.Ctor(item, pos);
        ShowNearDrum(entity, item);

        // Only item pop-ups are logged; the sprite overload writes no log line.
        GamePanelLog.Print(LC.T("log_gainLoot", item.item.Caption, item.Amount));

        return tooltip;
    }

    public static FindLootTooltip ShowTooltip(CharacterEntity entity, Sprite icon)
    {
        var tooltip = Instantiate(B.gameSettings.resourcesSettings.prefabs.FindLootTooltip.asset);
        tooltip.SetParent(SceneObj<GamePanel>.SceneInstance);

        var pos = entity.Instance.transform.position;

        tooltipsNearCharacter.Add(tooltip);
        tooltip.Ctor(icon, pos);
        ShowNearDrum(entity, icon);

        return tooltip;
    }
}
