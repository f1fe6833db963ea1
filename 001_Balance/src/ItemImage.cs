/*
 * Drives one draggable item icon for inventory, ammunition and exchange windows. Init fills the
 * icon, amount, tooltip, durability bar and kind background from an ItemInstance, and Update keeps
 * the durability bar and cancel button current. A drag lifts the icon onto the canvas root. The
 * target's OnDrop moves, swaps or exchanges items and calls Drop on the dragged icon. If no target
 * did that by OnEndDrag, a timed removal confirmation starts, and DestroyItem finishes it unless
 * the message is clicked. A click elsewhere, OnClose or DestroySelf also finishes a pending
 * removal.
 */
using System;
using Balance;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemImage : MonoBehaviour, IDragHandler, IDropHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
{
    [SerializeField] private CanvasGroup group = null;
    [SerializeField] private Image imageUI = null;
    [SerializeField] private Text textUI = null;
    [SerializeField] private Button removeMessage = null;
    [SerializeField] private Slider slider;
    [SerializeField] private Slider durability;
    [SerializeField] private Text durabilityText;
    [SerializeField] private GameObject durabilityBack;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Image usedImage;
    [SerializeField] public Image background;
    [SerializeField]
    private TutorialTooltipPlace tooltipPlace;
    [SerializeField]
    private GameObject newSign;

    /// <summary>
    /// Slot and position saved at drag start and restored by OnEndDrag.
    /// </summary>
    private Vector3 previousPos;
    private Transform previousParent;
    /// <summary>
    /// Root canvas transform, set in Start. The icon sits here while dragged so it can move freely
    /// and draw above other slots.
    /// </summary>
    private Transform canvasParent;
    /// <summary>
    /// Whether the amount label was visible at drag start, so OnEndDrag restores its real state
    /// instead of forcing it on.
    /// </summary>
    private bool textShown;
    private bool isMouseOver;

    /// <summary>
    /// Set at drag start and cleared by Drop. If it is still true at OnEndDrag, no target accepted
    /// the drop, and removal starts.
    /// </summary>
    private bool startDrag;

    private RawImageAnimator animator;

    /// <summary>
    /// True once a cancel listener has been added; Update shows the cancel button only then.
    /// </summary>
    private bool cancelButtonListener;
    private Coroutine removeCoroutine;
    private bool isDragging;

    /// <summary>
    /// Set by a same-pool swap so that OnEndDrag calls UpdateAction once and then clears the flag.
    /// </summary>
    public bool updateOnDragEnd;
    public Action<Item> OnBeginDragAction;
    public Action<Item> OnEndDragAction;
    public Action UpdateAction;
    /// <summary>
    /// When set, replaces all of OnDrop's own handling once the basic checks pass.
    /// </summary>
    public Action<PointerEventData> CustomOnDropAction = null;
    public bool cancelDrop;
    public bool undragable;

    public bool IsNew
    {
        get
        {
            if (newSign == null)
            {
                return false;
            }

            return newSign.activeSelf;
        }
        set
        {
            if (newSign != null)
            {
                newSign.SetActive(value);
            }
        }
    }

    /// <summary>
    /// True while the removal timer runs or while the used marker is shown. Dragging and dropping
    /// are refused in both cases.
    /// </summary>
    public bool Removing { get { return removeCoroutine != null || usedImage.isActiveAndEnabled; } }

    public Transform Parent
    {
        get{ return transform.parent; }
        set { transform.SetParent(value); }
    }

    public ItemsPoolComponent FromInventory { get; private set; }
    public Ammunition FromAmmunition { get; private set; }

    public Sprite Picture
    {
        get { return imageUI.sprite; }
    }

    public ItemInstance Item { get; set; }

    public RectTransform TextUIObj
    {
        get;
        set;
    }

    public string TextUI
    {
        get
        {
            return textUI.text;
        }
        set
        {
            textUI.text = value;
            // The label's parent holds its backing image, which is hidden for empty text, for
            // example for equipment. Needs TextUIObj, which Awake sets.
            TextUIObj.GetComponent<Image>().enabled = !string.IsNullOrEmpty(value);
        }
    }

    public void Init(ItemInstance item, ItemsPoolComponent fromInventory, Ammunition fromAmmunition = null, bool showAmount = true, bool showBackground = true)
    {
        Item = item;
        FromInventory = fromInventory;
        tooltipPlace.placeName = "inv_" + item.item.name;
        // Equipment, or showAmount false, shows no amount; otherwise an amount of 3 gives "x3".
        TextUI = item.item is Equipment || !showAmount ? string.Empty : "x" + item.Amount;
        imageUI.sprite = item.item.Icon;
        GetComponent<DescriptionToolTip>().Text = item.item.FullDescription;
        FromAmmunition = fromAmmunition;
        slider.value = item.item.UseTask != null ? 1f : 0f;

        ((CustomButton)(object)cancelButton).clickButtonsType = new System.Collections.Generic.List<PointerEventData.InputButton>()
        {
            PointerEventData.InputButton.Left,
            PointerEventData.InputButton.Right
        };


        UpdateDurability();

        // The used marker shows only when the ammunition's tool is this very instance, and it also
        // makes Removing true.
        usedImage.SetActive(fromAmmunition != null && fromAmmunition.ToolItem == item);
        durability.SetActive(item.IsChargeable);
        UpdateSlider(0);

        background.sprite = B.res.GetItemKindIcon(item.item.kind);
        background.SetActive(showBackground);
    }

    /// <summary>
    /// Lighter setup for a description entry: amount, icon and caption, with no pool, durability or
    /// background.
    /// </summary>
    public void Init(ItemInstanceDescription item)
    {
        TextUI = "x" + item.amount;
        imageUI.sprite = item.item.Icon;
        GetComponent<DescriptionToolTip>().Text = item.item.Caption;
        UpdateSlider(0);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Refused for undragable or removing icons, for the right button, and while raycasts are
        // off, as they are during a drag.
        if (undragable || Removing || !group.blocksRaycasts || eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }
        
        previousParent = transform.parent;
        previousPos = transform.position;
        Parent = canvasParent;
        IsNew = false;
        Item.isNew = false;

        textShown = TextUIObj.gameObject.activeInHierarchy;
        TextUIObj.SetActive(false);
        background.SetActive(false);
        // With raycasts off, the drop raycast hits the slot under the pointer rather than this
        // icon.
        group.blocksRaycasts = false;

        startDrag = true;

        if (OnBeginDragAction != null)
        {
            OnBeginDragAction(Item.item);
        }

        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        if (!Removing && !undragable)
        {
            transform.position = eventData.position;
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Runs on the target icon, and the dragged icon comes from pointerDrag. Unity's event
        // system sends this before the dragged icon's OnEndDrag, so the Drop calls here keep that
        // icon from starting removal.
        var itemImage = eventData.pointerDrag.GetComponent<ItemImage>();

        if (itemImage == null || itemImage.Removing || undragable || eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        if (CustomOnDropAction != null)
        {
            CustomOnDropAction(eventData);
            return;
        }

        if (cancelDrop)
        {
            return;
        }

        // A target that is itself awaiting removal accepts nothing; the drag is only cancelled.
        if (Removing)
        {
            itemImage.Drop();

            return;
        }

        // An icon dragged out of ammunition goes into a pool and its visual is destroyed.
        if (itemImage.FromAmmunition != null)
        {
            PutInThisOrOtherInventory(itemImage);

            Destroy(itemImage.gameObject);

            return;
        }

        // Across pools only an exchange window acts. First it tries a plain move of the dragged
        // item. If the other side has no room, the two items are swapped between the pools.
        if (FromInventory != itemImage.FromInventory)
        {
            itemImage.Drop();
            var exchange = SceneObj<GamePanel>.SceneInstance.CurrentWindow as ExchangeUI;

            if (exchange != null)
            {
                if (itemImage.ExchangeItem(exchange, false))
                {
                    return;
                }

                FromInventory.Pool.RemoveItemAtAll(Item);
                itemImage.FromInventory.Pool.RemoveItemAtAll(itemImage.Item);

                FromInventory.Pool.AddItems(itemImage.Item, false);
                itemImage.FromInventory.Pool.AddItems(Item, false);
            }

            return;
        }

        // item swap
        if ((itemImage.Item.item != null) == (Item.item != null))
        {
            FromInventory.Pool.Swap(Item, itemImage.Item);
            itemImage.Drop();

            itemImage.updateOnDragEnd = true;

        }

    }

    /// <summary>
    /// Uses this target's pool if it has room for this icon's Item; otherwise uses the dragged
    /// icon's own pool.
    /// </summary>
    private void PutInThisOrOtherInventory(ItemImage itemImage)
    {
        if ((FromInventory).Pool.HasFreeSlots(Item))
        {
            itemImage.PutInInventory(FromInventory.Pool);
        }
        else
        {
            itemImage.PutInInventory();
        }
    }

    /// <summary>
    /// Losing focus mid-drag ends the drag by hand: the end callback runs, the item is returned,
    /// this component is destroyed and the view is updated.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus || !isDragging)
        {
            return;
        }

        if (OnEndDragAction != null)
        {
            OnEndDragAction(Item.item);
        }

        PutInThisOrOtherInventory(this);

        Destroy(this);

        if (UpdateAction != null)
        {
            UpdateAction();
        }
    }

    /// <summary>
    /// Swaps the static icon for a RawImageAnimator on the first call only. DestroyImmediate is
    /// needed because Unity allows one Graphic per GameObject, so the animator could not be added
    /// while the Image still existed. The result is sized 75 by 75.
    /// </summary>
    public void SetTextureAnimated(Texture texture, float framesPerSecond)
    {
        if (animator != null)
        {
            return;
        }

        var rect = imageUI.rectTransform;
        DestroyImmediate(imageUI);

        animator = rect.gameObject.AddComponent<RawImageAnimator>();
        animator.SetTexture(texture, framesPerSecond, true);

        rect.sizeDelta = Vector2.one * 75.0f;
    }

    public void UpdateSlider(float value)
    {
        slider.value = value;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (undragable || Removing || eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);

        if (previousParent != null)
        {
            Parent = previousParent;
            transform.position = previousPos;

            background.SetActive(true);
        }

        TextUIObj.SetActive(textShown);
        group.blocksRaycasts = true;

        // Still set means no OnDrop called Drop, so the icon was dropped outside every target and
        // the removal confirmation starts.
        if (startDrag)
        {
            RemoveItem();
            startDrag = false;
        }

        if (OnEndDragAction != null)
        {
            OnEndDragAction(Item.item);
        }

        if (updateOnDragEnd && UpdateAction != null)
        {
            UpdateAction();

            updateOnDragEnd = false;
        }

        isDragging = false;
    }

    public void AddListenerCancelButton(UnityAction action)
    {
        cancelButtonListener = true;
        cancelButton.onClick.AddListener(action);
    }

    public void RemoveAllListenersCancelButton()
    {
        cancelButtonListener = false;
        cancelButton.onClick.RemoveAllListeners();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
    }

    public void Drop()
    {
        startDrag = false;
    }

    public void PutInInventory(ItemsPool pool = null)
    {
        // With no pool given, the item's own pool is meant.
        pool = pool ?? FromInventory.Pool;

        Drop();

        // Another pool matters only inside an exchange window. There ExchangeItem picks the
        // opposite side itself, and the argument only selects this branch.
        if (pool != FromInventory.Pool)
        {
            var exchange = SceneObj<GamePanel>.SceneInstance.CurrentWindow as ExchangeUI;

            if (exchange != null)
            {
                ExchangeItem(exchange);
            }

            return;
        }

        // When returning to its own pool, an icon from ammunition has its outerwear detached, then
        // UpdateAction refreshes the view.
        if (FromAmmunition != null)
        {
            FromAmmunition.DetachOuterwear();

            if (UpdateAction != null)
            {
                UpdateAction();
            }
        }
    }

    private void Awake()
    {
        TextUIObj = (RectTransform)textUI.transform.parent;
        // Any mouse click can finish a pending removal. OnDestroy unsubscribes so the static event
        // stops calling a destroyed icon.
        InputController.OnMouseClicked += ImmediateDestroyItem;
    }

    private void OnDestroy()
    {
        InputController.OnMouseClicked -= ImmediateDestroyItem;
    }

    private void Start()
    {
        canvasParent = GetComponentInParent<Canvas>().transform;
    }


    /// <summary>
    /// Acts only under the pointer. In an exchange window it moves the item across. Otherwise an
    /// item with a use task is used, and outerwear in a hero's inventory is taken off if worn from
    /// the hero's ammunition, else put on.
    /// </summary>
    private void DoubleClick()
    {
        if (!isMouseOver)
        {
            return;
        }

        var exchange = SceneObj<GamePanel>.SceneInstance.CurrentWindow as ExchangeUI;

        if (exchange != null)
        {
            ExchangeItem(exchange);

            return;
        }

        if (Item.item.UseTask != null)
        {
            UseItem();
        }
        else if (Item.item is Outerwear)
        {
            var hero = FromInventory.GetComponent<Hero>();
            if (hero != null)
            {
                if (FromAmmunition == hero.Ammo)
                {
                    hero.Ammo.DetachOuterwear();
                }
                else
                {
                    hero.Ammo.AttachOuterwear(Item, FromInventory.Pool);
                }
            }
        }
    }

    private void UseItem()
    {
        var character = SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter;
        if (character != null)
        {
            character.Entity.Items.UseItems(Item, character.Entity);
        }
    }

    public void UseItem(Character character)
    {
        if (character == null)
        {
            return;
        }

        // Outerwear not already worn moves onto the character: swapped between ammunitions if it
        // comes from one, otherwise attached from the pool. Consumables are used, and other items
        // do nothing.
        if (Item.item is Outerwear && character.Ammo.CurrentOuterwear != (Outerwear)Item.item)
        {
            if (FromAmmunition != null)
            {
                Ammunition.SwapOuterwear(FromAmmunition, character.Ammo);
            }
            else
            {
                character.Ammo.AttachOuterwear(Item, FromInventory.Pool);
            }

            return;
        }

        if (Item.item is ConsumableItem)
        {
            character.Entity.Items.UseItems(Item, character.Entity);
        }
    }

    private bool ExchangeItem(ExchangeUI exchange, bool printInLog = true)
    {
        // The target is the side the item is not in: from any pool other than LeftPool it goes
        // left, otherwise right.
        var pool = FromInventory.Pool != exchange.LeftPool ? exchange.LeftPool : exchange.RightPool;

        if (FromAmmunition != null)
        {
            if (pool.HasFreeSlots(Item))
            {
                FromAmmunition.DetachOuterwear(pool);

                return true;
            }
        }
        else if (Item.item is Equipment)
        {
            if (pool.HasFreeSlots(Item))
            {
                FromInventory.Pool.RemoveItemAtAll(Item);
                pool.AddItems(Item, false);

                return true;
            }
        }
        else
        {
            // Stackable items move one unit at a time: a stack of 5 leaves 4 here and adds 1 to
            // the other side.
            var part = new ItemInstance(Item.item, 1);

            if (pool.HasFreeSlots(part))
            {
                FromInventory.Pool.RemoveItem(Item, 1);
                pool.AddItems(part, false);

                return true;
            }
        }

        // Reached only when nothing moved. OnDrop passes false because it falls back to a swap.
        if (printInLog)
        {
            GamePanelLog.Print(LC.T("not_enough_space_in_inventory"));
        }

        return false;
    }

    /// <summary>
    /// Shows the removal message in place of the icon and hides amount, background and durability.
    /// After RemoveItemConfirmationTime the coroutine calls DestroyItem. Clicking the message
    /// restores the view and stops it. Listeners are cleared first so that repeated removals do not
    /// stack handlers.
    /// </summary>
    private void RemoveItem()
    {
        if (Item.item.UseTask != null)
        {
            slider.value = 0.0f;
        }

        imageUI.enabled = false;
        removeMessage.SetActive(true);

        if (Item.item is ConsumableItem)
        {
            TextUIObj.SetActive(false);
        }

        background.SetActive(false);
        durability.SetActive(false);
        ((Text)removeMessage.targetGraphic).text = LC.T("remove_item_confirmation");

        removeCoroutine = this.StartCoroutineWithCompletion(B.gameSettings.Inventory.RemoveItemConfirmationTime, DestroyItem);

        removeMessage.onClick.RemoveAllListeners();
        removeMessage.onClick.AddListener(() =>
            {
                imageUI.enabled = true;
                if (Item.item is ConsumableItem)
                {
                    TextUIObj.SetActive(true);
                }

                removeMessage.SetActive(false);
                durability.SetActive(Item.IsChargeable);
                background.SetActive(true);
                StopRemoveCoroutine();
            });
    }

    private void StopRemoveCoroutine()
    {
        StopCoroutine(removeCoroutine);
        removeCoroutine = null;
    }

    private void ImmediateDestroyItem()
    {
        // Clicks over this icon are ignored so the message itself can still cancel; any other
        // click finishes a visible confirmation at once.
        if (isMouseOver || removeMessage == null || !removeMessage.isActiveAndEnabled)
        {
            return;
        }

        DestroyItem();
    }

    /// <summary>
    /// Finishes removal in four steps. It stops the timer and returns ammunition outerwear via
    /// PutInInventory. It then hands the last pool entry with the same item definition to
    /// PutInPouch and reports the removal with the current amount. The list copy provides FindLast,
    /// and with no match that yields null.
    /// </summary>
    private void DestroyItem()
    {
        StopRemoveCoroutine();
        PutInInventory();

        ItemsPoolComponent.PutInPouch(FromInventory, new System.Collections.Generic.List<ItemInstance>(FromInventory.Pool.ReadableItems).FindLast(i => i.item == Item.item));

        R.game.progress.OnItemChanged(Item, Item.Amount, ItemChangedType.Remove);
    }

    /// <summary>
    /// Closing finishes a pending removal rather than dropping it.
    /// </summary>
    public void OnClose()
    {
        if (removeCoroutine != null)
        {
            DestroyItem();
        }
    }

    public void DestroySelf()
    {
        if (removeCoroutine != null)
        {
            DestroyItem();
        }

        Destroy(gameObject);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (isMouseOver)
            {
                SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
            }
        }

        if (cancelButton != null)
        {
            // Shown only with a listener and the pointer over the icon, and only while the slider
            // is strictly between 0 and 1: 0.4 shows it, 0 or 1 hides it.
            cancelButton.SetActive(cancelButtonListener && slider.value > 0 && slider.value < 1 && isMouseOver);
        }

        UpdateDurability();
    }

    private void UpdateDurability()
    {
        if (Item == null || !Item.IsChargeable)
        {
            return;
        }

        // Durability 30 of a maximum 120 gives 25. At 0 the fill rect is hidden.
        float percent = (float)(Item.Durability * 100.0 / Item.item.maxDurability);
        durability.value = percent;

        durability.fillRect.SetActive(!(percent == 0));
    }
}
