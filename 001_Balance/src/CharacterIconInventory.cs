/*
 * Inventory panel for one hero: portrait, stat sliders, effects, outerwear slot and an item-use
 * slot with task progress. It also accepts items dropped onto it. Ctor binds a hero, or with null
 * clears the display, and Update refreshes sliders, dead or anabiosis state, outerwear and task
 * progress every frame. Dropping an item that has a UseTask takes one unit out of the hero's pool
 * and holds it in itemToUse. ReturnItemToUse puts that unit back on cancel, before a save or on
 * close. The component subscribes to the pool's task-progress event and to the session save event,
 * and drops both in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Balance;
using UniLinq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterIconInventory : MonoBehaviour, IDropHandler
{
    [SerializeField] private GameObject characterIconInventory;
    [SerializeField] private Image characterIcon;
    [SerializeField] private Image characterIconLight;

    [SerializeField] private Sprite EmptyCharacterImage;
    [SerializeField] private Image DeadCharacterImage;

    [SerializeField] private Image healthIcon;
    [SerializeField] private Slider health;
    [SerializeField] private Slider warmth;
    [SerializeField] private Slider food;
    [SerializeField] private Slider stamina;
    [SerializeField] private Text warmthText;
    [SerializeField] private Text foodText;
    [SerializeField] private Text staminaText;
    [SerializeField] private Text outwearText;

    [SerializeField] private Button bioButton;
    [SerializeField] private EffectsContainerUI effectContainer;

    [SerializeField] private string warmthKey = "warmthCaption", foodKey = "satietyCaption", 
        staminaKey = "staminaCaption", outwearKey = "outwearCaption";

    [SerializeField] private GameObject outwearIcon;
    [SerializeField] private ItemImagePlace outerwearPlace;
    [SerializeField] private ItemImagePlace useItemPlace;
    [SerializeField] private RawImageAnimator taskIconAnimated;
    [SerializeField] private Slider taskProgressAnimated;
    [SerializeField] private Button cancelButtonAnimated;

    /// <summary>
    /// This puts the single held unit back into the hero's pool as a new instance of count 1. It
    /// hides the progress bar and clears PotentialItemToUse, then returns whatever AddItems hands
    /// back. It returns null when nothing is held.
    /// </summary>
    private ItemInstance ReturnItemToUse()
    {
        if (itemToUse != null)
        {
            ItemInstance leftovers = CurrentCharacter.ItemsPool.Pool.AddItems(new ItemInstance(itemToUse.item, 1));
            ShowTaskProgress();
            CurrentCharacter.Entity.PotentialItemToUse = null;

            itemToUse = null;
            return leftovers;
        }
        return null;
    }

    /// <summary>
    /// Any item held before is returned first, so at most one unit is held at a time. The new
    /// item's UseTask is then shown, one unit is removed from the pool and the change is reported
    /// as SetForUse. This needs a non-null item and a bound hero.
    /// </summary>
    private void SetItemToUse(ItemInstance val)
    {
        ReturnItemToUse();

        itemToUse = val;

        ShowTaskProgress(itemToUse.item.UseTask);

        CurrentCharacter.ItemsPool.Pool.RemoveItem(itemToUse, 1);

        // ReSharper disable once PossibleNullReferenceException
        R.game.progress.OnItemChanged(itemToUse, 1, ItemChangedType.SetForUse);
    }

    public Hero CurrentCharacter { get; private set; }

    public bool ShowUseItemPlace { get; set; }

    public void SetDeadImage (Sprite deadImage)
    {
        DeadCharacterImage.sprite = deadImage;
    }

    /// <summary>
    /// Labels are localized and the use slot is hidden on every call. With a null hero, the sliders
    /// are zeroed with their fills hidden, the portraits emptied, the bio listeners removed, the
    /// outerwear image destroyed and the effects cleared. CurrentCharacter is left unchanged.
    /// </summary>
    public void Ctor(Hero character = null, Action updateAction = null,
        Action<Item> onBeginDrag = null, Action<Item> onEndDrag = null)
    {
        warmthText.text = LC.T(warmthKey);
        foodText.text = LC.T(foodKey);
        staminaText.text = LC.T(staminaKey);
        outwearText.text = LC.T(outwearKey);

        useItemPlace.SetActive(false);

        if (character == null)
        {
            health.value = 0;
            warmth.value = 0;
            food.value = 0;
            stamina.value = 0;

            warmth.fillRect.SetActive(false);
            food.fillRect.SetActive(false);
            stamina.fillRect.SetActive(false);

            characterIcon.sprite = EmptyCharacterImage;
            // Empty portraits stop catching raycasts.
            characterIcon.raycastTarget = false;

            characterIconLight.sprite = EmptyCharacterImage;
            characterIconLight.raycastTarget = false;

            bioButton.onClick.RemoveAllListeners();

            if (outerwear != null)
            {
                Destroy(outerwear.gameObject);
                outwearIcon.SetActive(true);
            }

            effectContainer.transform.DestroyAllChildren();
            return;
        }

        if (CurrentCharacter != null)
        {
            CurrentCharacter.ItemsPool.Pool.OnItemTaskProgress -= UpdateItemTask;
        }

        CurrentCharacter = character;

        characterIcon.sprite = CurrentCharacter.Entity.Description.fullLengthIcon;
        characterIconLight.sprite = CurrentCharacter.Entity.Description.fullLengthIconLight;

        Stats characterStats = character.Entity.stats;
        if (processes != null)
        {
            for (int i = 0; i < processes.Count(); i++)
            {
                processes[i] = null;
            }
        }

        // There is one slider process per stat, in the order health (with its icon), food,
        // stamina, warmth. They are updated at once so the bars are correct before the first
        // Update.
        processes = new StatSliderProcess[]
        {
            new IconSliderProcess(health, characterStats[StatType.Health], healthIcon),
            new StatSliderProcess(food, characterStats[StatType.Food]),
            new StatSliderProcess(stamina, characterStats[StatType.Stamina]),
            new StatSliderProcess(warmth, characterStats[StatType.Warmth])
        };

        for (int i = 0; i < processes.Length; i++)
        {
            processes[i].Update();
        }

        if (statValues.Count == 0)
        {
            statValues.Add(StatType.Food, characterStats[StatType.Food].value);
            statValues.Add(StatType.Stamina, characterStats[StatType.Stamina].value);
            statValues.Add(StatType.Warmth, characterStats[StatType.Warmth].value);
        }

        ItemInstance itemTask;

        // Item tasks are keyed by entity. If the hero already has one running, the use slot shows
        // that item and its cancel button calls CancelTaskAction.
        bool hasItemTask = CurrentCharacter.ItemsPool.Pool.ItemTasks.TryGetValue(CurrentCharacter.Entity, out itemTask);
        if (hasItemTask)
        {
            useItemPlace.SetActive(true);
            // ReSharper disable once PossibleNullReferenceException
            currentItem = useItemPlace.Equip(itemTask, CurrentCharacter.ItemsPool, CurrentCharacter.Ammo);
            currentItem.AddListenerCancelButton(CancelTaskAction);
        }

        // Equipping outwear onto character.
        outerwear = outerwearPlace.Equip(new ItemInstance(CurrentCharacter.Ammo.CurrentOuterwear), CurrentCharacter.ItemsPool, CurrentCharacter.Ammo, true);
        outwearIcon.SetActive(false);

        // cancelDrop and CustomOnDropAction send anything dropped onto the outerwear image back
        // into this OnDrop.
        if (outerwear != null)
        {
            outerwear.cancelDrop = true;
            outerwear.CustomOnDropAction = OnDrop;
        }

        if (outerwear != null && onBeginDrag != null)
        {
            outerwear.OnBeginDragAction = onBeginDrag;
        }

        if (outerwear != null && onEndDrag != null)
        {
            outerwear.OnEndDragAction = onEndDrag;
        }

        // This is run here so the dead or anabiosis look is correct before the first frame.
        DeadAndAnabiosysCheck();

        // Subscribed on every Ctor call; the previous hero's subscription is removed above.
        CurrentCharacter.ItemsPool.Pool.OnItemTaskProgress += UpdateItemTask;

        // Earlier listeners are removed so only one is registered.
        bioButton.onClick.RemoveAllListeners();
        bioButton.onClick.AddListener(() => { GamePanel.SceneInstance.ShowBioWindow(CurrentCharacter.Entity.Description); });

        // These callbacks are stored so that outerwear equipped later in OnDrop gets the same drag
        // hooks, and cancels can refresh the owner.
        UpdateAction = updateAction;
        OnBeginDragAction = onBeginDrag;
        OnEndDragAction = onEndDrag;
    }

    /// <summary>
    /// Outerwear is equipped again without the drag callbacks. Nothing happens if there is no hero,
    /// ammo or outerwear.
    /// </summary>
    public void UpdateOutwearPlace()
    {
        if (CurrentCharacter == null || CurrentCharacter.Ammo == null || CurrentCharacter.Ammo.CurrentOuterwear == null)
            return;

        outerwear = outerwearPlace.Equip(new ItemInstance(CurrentCharacter.Ammo.CurrentOuterwear), CurrentCharacter.ItemsPool, CurrentCharacter.Ammo, true);
        outwearIcon.SetActive(false);

        if (outerwear != null)
        {
            outerwear.cancelDrop = true;
            outerwear.CustomOnDropAction = OnDrop;
        }
    }

    /// <summary>
    /// The dead image and the live portrait are swapped by IsDead. The anabiosis setup runs only on
    /// entry, while its image is still hidden. It sets the task icon by AnabiosisTag, drops the
    /// portrait alpha to 0.5, hides the light and turns off outerwear raycasts. The fuel fill is
    /// refreshed on every call. The return value of IsDead lets Update stop early.
    /// </summary>
    private bool DeadAndAnabiosysCheck()
    {
        if (CurrentCharacter.IsDead)
        {
            DeadCharacterImage.SetActive(true);
            characterIconInventory.SetActive(false);
        }
        else
        {
            DeadCharacterImage.SetActive(false);
            characterIconInventory.SetActive(true);
        }

        if (CurrentCharacter.IsInAnabiosis)
        {
            if (!anabiosisImage.gameObject.activeSelf)
            {
                anabiosisImage.gameObject.SetActive(true);

                var iconRes = B.res.GetTaskIconResource(CurrentCharacter.AnabiosisTag);
                anabiosisIcon.SetTexture(iconRes.icon.asset.texture, iconRes.framesPerSecond);
                characterIcon.color = new Color(characterIcon.color.r, characterIcon.color.g, characterIcon.color.b, 0.5f);
                characterIconLight.SetActive(false);

                var raycasts = outerwearPlace.GetComponentsInChildren<Graphic>();
                foreach (var raycast in raycasts)
                {
                    raycast.raycastTarget = false;
                }

                outwearPlaceRaycastActive = true;
            }

            anabiosisSlider.fillAmount = CurrentCharacter.Entity.AnabiosisEntity.NormalizeFuel;
        }
        else
        {
            if (anabiosisImage.gameObject.activeSelf)
            {
                anabiosisImage.gameObject.SetActive(false);
            }

            characterIconLight.SetActive(true);
            characterIcon.color = new Color(characterIcon.color.r, characterIcon.color.g, characterIcon.color.b, 1);
        }

        return CurrentCharacter.IsDead;
    }

    private void Update()
    {
        if (CurrentCharacter == null)
            return;

        // For a dead hero, sliders, effects and task progress are no longer refreshed.
        if (DeadAndAnabiosysCheck()) return;

        // Raycasts are turned back on once after the coma ends.
        if (outwearPlaceRaycastActive && !CurrentCharacter.IsInAnabiosis)
        {
            var raycasts = outerwearPlace.GetComponentsInChildren<Graphic>();
            foreach (var raycast in raycasts)
            {
                raycast.raycastTarget = true;
            }

            outwearPlaceRaycastActive = false;
        }

        DestroyOuterwearIfNeeded();

        for (int i = 0; i < processes.Length; i++)
        {
            processes[i].Update();
        }

        effectContainer.FillEffects(CurrentCharacter.Entity);

        // The use slot is visible when an item image exists or when ShowUseItemPlace is set from
        // outside. OnDisable clears that flag.
        useItemPlace.gameObject.SetActive(currentItem != null || ShowUseItemPlace);

        // Once the hero's entity drops out of ItemTasks, the item image in the slot is destroyed.
        if (currentItem != null && !CurrentCharacter.Entity.Items.ItemTasks.ContainsKey(CurrentCharacter.Entity))
        {
            Destroy(currentItem.gameObject);
            currentItem = null;
        }

        // A task with an animated icon shows the bar once. The bar is hidden only when no item is
        // held and no task runs, so a held item keeps it visible.
        TaskInstance task = CurrentCharacter.Entity.ActiveTask;
        if (task != null && task.AnimatedIcon != null && !taskProgressAnimated.gameObject.activeSelf)
        {
            ShowTaskProgress(task.task);
        }
        else if (itemToUse == null && task == null && taskProgressAnimated.gameObject.activeSelf)
        {
            ShowTaskProgress();
        }

        if (task != null && taskProgressAnimated.gameObject.activeSelf)
        {
            // The bar shows the share of time left. For example, time 10 with remainTime 4 gives
            // 0.4, so the bar empties as the task runs.
            taskProgressAnimated.value = (float) (task.lifeTime.remainTime / task.lifeTime.time);
        }
    }

    private void DestroyOuterwearIfNeeded()
    {
        if (CurrentCharacter.Ammo.CurrentOuterwear == null)
        {
            outwearIcon.SetActive(true);
            if (outerwear != null)
            {
                Destroy(outerwear.gameObject);
                outerwear = null;
            }
        }
    }

    /// <summary>
    /// With null, the bar and icon are hidden. Otherwise the bar starts full, the icon animates and
    /// the tooltip shows the caption. The cancel trigger is enabled only when the hero has no
    /// pending decision, the current task (if any) can be cancelled and the game is not paused.
    /// When the trigger is disabled, the cancel button is hidden.
    /// </summary>
    private void ShowTaskProgress(Task task = null)
    {
        if (task == null)
        {
            taskProgressAnimated.SetActive(false);
            taskIconAnimated.SetActive(false);
        }
        else
        {
            AnimatedTexture settings = task.AnimatedIcon;

            taskProgressAnimated.SetActive(true);
            taskIconAnimated.SetActive(true);

            taskProgressAnimated.value = 1;
            taskIconAnimated.SetTexture(settings.texture, settings.framesPerSecond);

            taskProgressAnimated.GetComponent<DescriptionToolTip>().Text = task.Caption;

            EventTrigger trigger = taskProgressAnimated.GetComponent<EventTrigger>();
            trigger.enabled = CurrentCharacter.MakingDecision == null &&
                              (CurrentCharacter.Entity.ActiveTask == null || CurrentCharacter.Entity.ActiveTask.task.CanCancel) &&
                              !GamePanel.ActivePause;

            if (!trigger.enabled)
                cancelButtonAnimated.SetActive(false);
        }
    }

    /// <summary>
    /// This returns the ItemImage under the dragged object after calling Drop on it, or null if
    /// there is none.
    /// </summary>
    private ItemImage GetValidPointerData(PointerEventData eventData)
    {
        if (eventData == null || eventData.pointerDrag == null)
        {
            return null;
        }

        var itemImage = eventData.pointerDrag.GetComponentInChildren<ItemImage>();
        if (itemImage == null)
        {
            return null;
        }

        itemImage.Drop(); // drop anyway

        return itemImage;
    }

    /// <summary>
    /// Guards run in order. A right-button drop is ignored. With no hero bound, the item goes to
    /// the controlled character's pool. If the hero is in anabiosis, being carried or carrying
    /// someone, a tooltip is shown and the item is sent back. A busy, fallen or item-holding hero
    /// sends it back silently. Only items with a UseTask, or outerwear, get past these guards.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        var drop = eventData.pointerDrag.GetComponent<ItemImage>();
        if (drop == null || eventData.button == PointerEventData.InputButton.Right)
        {
            return;
        }

        if (CurrentCharacter == null)
        {
            // The fallback pool belongs to the character currently controlled by
            // CharacterMoveController, not necessarily the one shown here.
            drop.PutInInventory(SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool.Pool);
            return;
        }

        if (CurrentCharacter.CurrentState == CharacterState.StateType.Anabiosis || CurrentCharacter.CurrentState == CharacterState.StateType.Carried)
        {
            GlobalTextTooltip.Show(LC.T("InventoryTooltip_ComaState"));

            if (!drop.Removing)
            {
                drop.PutInInventory(SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool.Pool);
            }

            return;
        }

        if (CurrentCharacter.Carried != null)
        {
            GlobalTextTooltip.Show(LC.T("InventoryTooltip_CarrierState"));

            if (!drop.Removing)
            {
                drop.PutInInventory(SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool.Pool);
            }

            return;
        }

        if (CurrentCharacter == null || ((CurrentCharacter.Entity.ActiveTask != null && !(drop.Item.item is Outerwear)) || CurrentCharacter.IsFallen || itemToUse != null))
        {
            if (!drop.Removing)
            {
                drop.PutInInventory(SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool.Pool);
            }

            return;
        }

        ItemImage image = GetValidPointerData(eventData);
        // Because && binds tighter than ||, the drop is rejected when there is no image, when the
        // item has neither a UseTask nor the Outerwear type, or when the image is being removed.
        if (image == null || image.Item.item.UseTask == null && !(image.Item.item is Outerwear) || image.Removing)
        {
            return;
        }

        if (image.Item.item is Outerwear)
        {
            image.UseItem(CurrentCharacter);
        }
        else if (CurrentCharacter.Entity.CanStartItemTask(image.Item))
        {
            // A non-outerwear item is held only if the entity can start its task.
            // PotentialItemToUse is set first and cleared again by ReturnItemToUse.
            CurrentCharacter.Entity.PotentialItemToUse = image.Item.item.UseTask;
            SetItemToUse(image.Item);
        }

        if (image.OnEndDragAction != null)
        {
            // Used for stash cleanup
            image.OnEndDragAction(image.Item.item);
        }

        if (image.Item.item is Outerwear)
        {
            // Unlike UpdateOutwearPlace, a newly equipped outerwear image also gets the stored
            // drag callbacks.
            outerwear = outerwearPlace.Equip(image.Item, CurrentCharacter.ItemsPool, CurrentCharacter.Ammo, true);
            outwearIcon.SetActive(false);

            if (outerwear != null)
            {
                outerwear.cancelDrop = true;
                outerwear.CustomOnDropAction = OnDrop;
                outerwear.OnBeginDragAction = OnBeginDragAction;
                outerwear.OnEndDragAction = OnEndDragAction;
            }

            // No item deliver for us, so just destroy it
            image.DestroySelf();

            if (UpdateAction != null)
            {
                UpdateAction();
            }
        }
    }

    public Action UpdateAction;
    public Action<Item> OnBeginDragAction;
    public Action<Item> OnEndDragAction;
    private ItemImage currentItem, outerwear;
    private readonly Dictionary<StatType, double> statValues = new Dictionary<StatType, double>();
    private StatSliderProcess[] processes;
    public GameObject anabiosisImage;
    public RawImageAnimator anabiosisIcon;
    public Image anabiosisSlider;

    /// <summary>
    /// With no held item, this cancels the entity's task. Otherwise it only returns the held unit.
    /// Either way the owner is refreshed.
    /// </summary>
    public void CancelTaskAction()
    {
        if (itemToUse == null)
        {
            CurrentCharacter.Entity.CancelTask();
        }
        else
        {
            ReturnItemToUse();
        }

        if (UpdateAction != null)
        {
            UpdateAction();
        }
    }

    /// <summary>
    /// This unpauses, waits a frame before cancelling, and waits another frame before pausing
    /// again, which is skipped in the tutorial.
    /// </summary>
    private IEnumerator CancelTask()
    {
        GamePanel.SceneInstance.Pause(false);
        yield return null;

        CurrentCharacter.Entity.CancelTask();

        if (UpdateAction != null)
        {
            UpdateAction();
        }

        yield return null;

        if (!MainMenuScene.TutorialSelected)
        {
            GamePanel.SceneInstance.Pause(true);
        }
    }

    /// <summary>
    /// The pool raises progress for any entity, so progress is forwarded only for this hero and
    /// only while an item image exists.
    /// </summary>
    private void UpdateItemTask(CharacterEntity entity, float value)
    {
        if (currentItem != null && CurrentCharacter.Entity == entity)
        {
            currentItem.UpdateSlider(value);
        }
    }

    private void OnDisable()
    {
        useItemPlace.SetActive(false);
        // The flag is reset so the slot stays hidden until it is set again after re-enabling.
        ShowUseItemPlace = false;
    }

    private void OnDestroy()
    {
        // This removes the save subscription added in Awake and the pool subscription added in
        // Ctor.
        SingletonComponent<GameSessionControllersAggregator>.Instance.OnSaveGame -= BeforeSave;

        if (CurrentCharacter != null)
        {
            CurrentCharacter.ItemsPool.Pool.OnItemTaskProgress -= UpdateItemTask;
        }
    }

    private void Awake()
    {
        SingletonComponent<GameSessionControllersAggregator>.Instance.OnSaveGame += BeforeSave;
    }

    private void BeforeSave()
    {
        // Refund items, so they will be saved too 
        ReturnItemToUse();
    }

    /// <summary>
    /// A held unit is returned to the pool, and what AddItems handed back is passed to the entity's
    /// UseItems. If the outerwear image was dragged out of its slot, the outerwear is detached from
    /// the ammo before the image closes. The image is destroyed if no outerwear remains.
    /// </summary>
    public void OnClose()
    {
        if (itemToUse != null)
        {
            ItemInstance leftovers = ReturnItemToUse();
            CurrentCharacter.Entity.Items.UseItems(leftovers, CurrentCharacter.Entity);
        }

        if (outerwear != null)
        {
            if (!outerwear.transform.IsChildOf(outerwearPlace.transform))
            {
                CurrentCharacter.Ammo.DetachOuterwear();
            }

            outerwear.OnClose();
            DestroyOuterwearIfNeeded();
        }

        taskProgressAnimated.SetActive(false);
    }

    public void ResetUseItem()
    {
        // Only the reference is cleared. The image object itself is not destroyed here.
        currentItem = null;
    }

    /// <summary>
    /// True while outerwear raycasts are switched off for anabiosis. Update turns them back on when
    /// the flag is set.
    /// </summary>
    private bool outwearPlaceRaycastActive;

    /// <summary>
    /// The one unit taken out of the pool while its use task waits, or null.
    /// </summary>
    private ItemInstance itemToUse;
}
