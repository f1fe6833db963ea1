/*
 * Drives a repair panel in which a tool, dropped or loaded in, is shown with its repair recipe.
 * Each ingredient sits in a fixed slot opposite the squad's stock of it, and the craft button is
 * enabled only when every amount is covered. Assigning TaskHolder greys or restores the whole
 * panel. RepairClick runs the Repairing coroutine, which starts the repair task on the current
 * hero, restores durability, plays the button animation and the repair sound, and fills the slider
 * on both the window's tool image and currentToolItemImage. Meanwhile the static isRepairing flag
 * blocks new loads here and the click and drag handlers of every ToolItemImage.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using UniLinq;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class RepairWindow : MonoBehaviour,
                            IDropHandler
{
  private enum ResipeItems
  {
    tape,
    grindstone,
    boards
  }

  /// <summary>
  /// Number of slots created in each of the required and in-stock rows; Parenting indexes slots 0
  /// to 2, so this must be at least three.
  /// </summary>
  [SerializeField] private int itemImagePlaceCount = 3;
  /// <summary>
  /// Divides the per-frame slider step in UpdateSlider; with 2, an empty slider fills in about two
  /// seconds of unscaled time.
  /// </summary>
  [SerializeField] private float updateTime = 2f;
  [SerializeField] private float repairedSliderValue = 0.4f;

  [SerializeField] private ToolItemImage toolImage;
  [SerializeField] private ItemImage resipeItemImage;
  [SerializeField] private GameObject requiredContent;
  [SerializeField] private GameObject inStockContent;
  [SerializeField] private GameObject itemImagePlace;

  [SerializeField] private CraftButtonUI craftButton;

  [SerializeField] private Image playCircleButton;
  [SerializeField] private Text craftButtonText;

  [SerializeField] private Text underButtonText;

  [SerializeField] private Text repairWindowCaption;
  [SerializeField] private string repairWindowCaptionText;

  [SerializeField] private Text requiredItemCaption;
  [SerializeField] private string requiredItemCaptionText;

  [SerializeField] private Text inStockItemCaption;
  [SerializeField] private string inStockItemCaptionText;

  [SerializeField] private string canNotBeRepaired;
  [SerializeField] private string chooseTool;
  [SerializeField] private string findWorkbench;
  [SerializeField] private string repairInProgress;

  [SerializeField] private Animator repairedAnimator;

  [SerializeField] private Material greyScale;

  [SerializeField] private Image headerImage;
  [SerializeField] private Image frameImage;
  [SerializeField] private Image bottomImage;
  [SerializeField] private Image dotsImage;
  [SerializeField] private Image upperLine;
  [SerializeField] private Image bottomLine;
  [SerializeField] private Image connectionLine;

  /// <summary>
  /// Slot objects built once in Start; their order matches the fixed indices used by Parenting.
  /// </summary>
  private List<GameObject> requiredPlaces = new List<GameObject>();
  /// <summary>
  /// Item images spawned into the slots by LoadTool; Reset destroys them and clears these lists.
  /// </summary>
  private List<ItemImage> requiredItems = new List<ItemImage>();

  private List<GameObject> inStockPlaces = new List<GameObject>();
  private List<ItemImage>  inStockItems = new List<ItemImage>();

  public System.Action UpdateAction;
  /// <summary>
  /// Tool image outside this window that mirrors the repair: Repairing fills its slider and clears
  /// its repair frame, so it has to be assigned before RepairClick.
  /// </summary>
  [HideInInspector]
  public ToolItemImage currentToolItemImage;
  private ItemInstance currentItem;
  [SerializeField] private Color greyTextColor = new Color(0.55f, 0.55f, 0.55f, 1f);
  [SerializeField] private Color normalTextColor = new Color(0f, 0.92f, 1f, 1f);
  private float itemPlaceScale = 0.9f;
  private ITaskHolder taskHolder;
  /// <summary>
  /// Setting it greys the panel when null and restores it otherwise; LoadTool and Reset also read
  /// it to choose between the craft button and the hint text.
  /// </summary>
  public ITaskHolder TaskHolder
  {
    get { return taskHolder; }
    set
    {
      taskHolder = value;
      EnableRapairWindow(taskHolder != null);
    }
  }

  public CharacterEntity character;
  /// <summary>
  /// Recomputed by LoadTool: it starts from NeedRepair and is cleared by an empty recipe or by any
  /// ingredient the squad lacks enough of.
  /// </summary>
  private bool canBeRepaired = true;

  /// <summary>
  /// Static so ToolItemImage.IsBlocked can read it; set by Repairing until its last step, and
  /// cleared whenever any repair window is enabled.
  /// </summary>
  public static bool isRepairing = false;

  /// <summary>
  /// Created during Repairing; while it is non-null the end-of-repair cleanup is still pending,
  /// which OnDisable relies on.
  /// </summary>
  private AudioSource source;

  /// <summary>
  /// Slots must exist before Reset, which walks them to grey them and clear their red backgrounds.
  /// </summary>
  private void Start()
  {
    for (int i = 0; i < itemImagePlaceCount; i++)
    {
      requiredPlaces.Add(CreateItemPlace(requiredContent));
      inStockPlaces.Add(CreateItemPlace(inStockContent));
    }

    Reset();
    repairWindowCaption.text = LC.T(repairWindowCaptionText);
    requiredItemCaption.text = LC.T(requiredItemCaptionText);
    inStockItemCaption.text = LC.T(inStockItemCaptionText);
  }

  private GameObject CreateItemPlace(GameObject parent)
  {
    var itemPlace = Instantiate(itemImagePlace);

    itemPlace.transform.SetParent(parent);
    itemPlace.transform.position = Vector3.zero;
    itemPlace.transform.localScale = new Vector3(itemPlaceScale, itemPlaceScale, itemPlaceScale);

    return itemPlace;
  }

  /// <summary>
  /// Shows the repair frame only while the item needs repair and the window still counts it as
  /// repairable; otherwise it hides the frame and clears canBeRepaired, which stays false until
  /// LoadTool recomputes it.
  /// </summary>
  private void CheckDurability(ItemInstance itemToCheck)
  {
    if (itemToCheck.NeedRepair && canBeRepaired)
    {
      toolImage.RepairFrame(true);
    }
    else
    {
      toolImage.RepairFrame(false);
      canBeRepaired = false;
    }
  }

  private void OnEnable()
  {
    isRepairing = false;
  }

  /// <summary>
  /// A null material puts back each Image's default material; greyScale is swapped in when
  /// disabled.
  /// </summary>
  private void EnableRapairWindow(bool enable)
  {
    requiredItemCaption.color = enable ? normalTextColor : greyTextColor;
    inStockItemCaption.color = enable ? normalTextColor : greyTextColor;

    headerImage.material = enable ? null : greyScale;
    frameImage.material = enable ? null : greyScale;
    bottomImage.material = enable ? null : greyScale;
    dotsImage.material = enable ? null : greyScale;
    upperLine.material = enable ? null : greyScale;
    bottomLine.material = enable ? null : greyScale;
    connectionLine.material = enable ? null : greyScale;

    EnablePlaces(inStockPlaces, enable);
    EnablePlaces(requiredPlaces, enable);

    EnableGameObject(toolImage.gameObject, enable);
  }

  /// <summary>
  /// Only slots that carry an Image on their root object are affected.
  /// </summary>
  private void EnablePlaces(List<GameObject> places, bool enable)
  {
    foreach (var place in places)
    {
      Image container = place.gameObject.GetComponent<Image>();
      if (container != null)
      {
        container.material = enable ? null : greyScale;
      }
    }
  }

  /// <summary>
  /// Covers the object's own Image and its active child Images, so the icon, frames and slider turn
  /// grey together.
  /// </summary>
  private void EnableGameObject(GameObject go, bool enable)
  {
    Image[] itemImage = go.GetComponentsInChildren<Image>();
    foreach (var image in itemImage)
    {
      image.material = enable ? null : greyScale;
    }
  }

  /// <summary>
  /// If the window closes while the repair sound source still exists, this repeats the tail of
  /// Repairing: it destroys the source, restores raycasts on the tool image and calls Pause(true)
  /// unless a tutorial is selected. Game sounds are unmuted on every disable.
  /// </summary>
  private void OnDisable()
  {
    SceneObj<GamePanel>.SceneInstance.MuteGameSounds(false);
    if (source != null)
    {
      Destroy(source.gameObject);
      source = null;
      toolImage.BlockRaycast(true);
      if (!MainMenuScene.TutorialSelected)
      {
        SceneObj<GamePanel>.SceneInstance.Pause(true);
      }
    }
  }

  /// <summary>
  /// Maps ingredients to fixed slots by item name: Tape to 0, Grindstone to 1, Boards to 2, and
  /// anything else shares slot 0. Both rows use the same mapping, so a required item sits opposite
  /// its stock count.
  /// </summary>
  private GameObject Parenting(ItemImage itemImage, ItemInstance item, List<GameObject> places)
  {
    if (item.item.name == "Tape")
    {
      itemImage.SetParent(places[0]);
      return places[0];
    }

    if (item.item.name == "Grindstone")
    {
      itemImage.SetParent(places[1]);
      return places[1];
    }

    if (item.item.name == "Boards")
    {
      itemImage.SetParent(places[2]);
      return places[2];
    }

    itemImage.SetParent(places[0]);
    return places[0];
  }

  public void LoadTool(ItemInstance tool)
  {
    // Ignored while a repair runs, so the shown tool cannot change mid-repair.
    if (isRepairing)
    {
      return;
    }

    // A tool currently held as ToolItem by any squad character is rejected without touching the
    // panel.
    var repairingItems = R.game.world.squad.Characters.Select(x => x.Ammo.ToolItem);
    if (tool != null && repairingItems.Contains(tool))
    {
      return;
    }

    // Reset runs before the null check, so LoadTool(null) simply empties the panel.
    Reset();

    if (tool == null)
    {
      return;
    }

    craftButton.gameObject.SetActive(taskHolder != null);
    underButtonText.gameObject.SetActive(taskHolder == null);

    currentItem = tool;
    toolImage.Init(currentItem);
    toolImage.ResetWindow = Reset;

    canBeRepaired = tool.NeedRepair;

    // The recipe is looked up with the character's Description when a character is set, and with
    // null otherwise.
    var repairTask = (currentItem.item as ToolWeapon).GetRepairRecipe(character != null ? character.Description : null).ToList();

    if (repairTask.Count == 0)
    {
      canBeRepaired = false;
      ShowCraftButton(false);
      underButtonText.text = LC.T(canNotBeRepaired);
    }

    // Runs after Reset, so slots show un-greyed even without a task holder; only the craft
    // button's visibility then reflects the missing holder.
    EnablePlaces(inStockPlaces, true);
    EnablePlaces(requiredPlaces, true);
    EnableGameObject(toolImage.gameObject, true);

    for (int i = 0; i < repairTask.Count; i++)
    {
      var curItem = repairTask[i];

      //Required craft places
      var requiredItem = Instantiate(resipeItemImage);

      Parenting(requiredItem, curItem, requiredPlaces);

      requiredItem.transform.localPosition = Vector3.zero;
      requiredItem.Init(curItem, null, null, true, true);
      requiredItem.undragable = true;
      requiredItem.background.SetActive(false);

      requiredItems.Add(requiredItem);

      //Item from stock
      var inStockItemsList = R.game.world.squad.Items.ReadableItems.FindAll(item => item.item == curItem.item);
      // Stock is summed across every squad stack of the same item definition; for example, stacks
      // of 2 and 1 boards give 3.
      int totalItemAmount  = inStockItemsList.Sum(item => item.Amount);

      // Once one ingredient is short the flag stays false; for example, needing 4 boards against a
      // stock of 3 makes it false and marks that stock slot red below.
      if (canBeRepaired)
      {
        canBeRepaired = curItem.Amount <= totalItemAmount;
      }

      // The stock image shows a new ItemInstance carrying the summed amount, not any one real
      // stack.
      var stockItem = new ItemInstance(curItem.item, totalItemAmount);

      var inStockItem = Instantiate(resipeItemImage);

      var place = Parenting(inStockItem, curItem, inStockPlaces);
      var itemImagePlaceRepairWindow = place.GetComponent<ItemImagePlaceRepairWindow>();

      /* Check if stock amount === curItem.Amount */
      itemImagePlaceRepairWindow.RedBack(totalItemAmount < curItem.Amount);

      inStockItem.transform.localPosition = Vector3.zero;
      inStockItem.Init(stockItem, null, null, true, true);
      inStockItem.undragable = true;
      inStockItem.background.SetActive(false);

      inStockItems.Add(inStockItem);
    }

    // Enabled only when the recipe is non-empty, the tool needs repair and every ingredient is
    // covered.
    EnableCraftButton(canBeRepaired);
  }

  /// <summary>
  /// Only a ToolItemImage that is not in use loads a tool here; other dragged objects are ignored.
  /// </summary>
  public void OnDrop(PointerEventData eventData)
  {
    var itemImage = eventData.pointerDrag.GetComponent<ToolItemImage>();

    if (itemImage != null && !itemImage.IsInUse)
    {
      LoadTool(itemImage.Item);
    }
  }

  /// <summary>
  /// Clears everything LoadTool built and restores the hint text: choose a tool when there is a
  /// task holder, find a workbench when there is none. It is also assigned as the tool image's
  /// ResetWindow, so starting a drag out of the window empties it.
  /// </summary>
  public void Reset()
  {
    EnablePlaces(inStockPlaces, taskHolder != null);
    EnablePlaces(requiredPlaces, taskHolder != null);
    EnableGameObject(toolImage.gameObject, taskHolder != null);

    if (taskHolder != null)
    {
      underButtonText.text = LC.T(chooseTool);
    }
    else
    {
      underButtonText.text = LC.T(findWorkbench);
    }

    ShowCraftButton(false);

    foreach (var itemImage in inStockItems)
    {
      Destroy(itemImage.gameObject);
    }

    inStockItems.Clear();

    foreach (var itemImage in requiredItems)
    {
      Destroy(itemImage.gameObject);
    }

    requiredItems.Clear();

    toolImage.Reset();

    foreach (var place in inStockPlaces)
    {
      place.GetComponent<ItemImagePlaceRepairWindow>().RedBack(false);
    }
  }

  private void EnableCraftButton(bool enable)
  {
    craftButton.Enable(enable);
  }

  /// <summary>
  /// The hint text under the button is shown exactly when the button is hidden.
  /// </summary>
  public void ShowCraftButton(bool show)
  {
    craftButton.Show(show);
    underButtonText.gameObject.SetActive(!show);
  }

  //UIButton click
  public void RepairClick()
  {
    StartCoroutine(Repairing());
  }

  /// <summary>
  /// Order matters. The task starts and durability is restored first. Then the button animation,
  /// task completion, slider fill and done animation are awaited in turn. Raycasts, pause, sounds
  /// and isRepairing are restored only after the repair sound ends.
  /// </summary>
  private IEnumerator Repairing()
  {
    isRepairing = true;

    Balance.Task repairTask = (currentItem.item as ToolWeapon).RepairTask;
    Hero hero = SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter;

    if (repairTask == null)
    {
      yield break;
    }

    // The task is bound to the current task holder and given to the hero both as PotentialTask and
    // through StartTaskAction.
    TaskInstance task = new TaskInstance(repairTask, taskHolder);

    hero.Entity.PotentialTask = task;
    task.lifeTime.time = 0.0001f;
    hero.Entity.HandleAction(new Balance.StartTaskAction(task));
    // Durability is set to full at once; the slider fill that follows only shows it.
    currentItem.Durability = currentItem.item.maxDurability;
    // Game sounds are muted and Pause(false) is called for the repair's duration; both are undone
    // at the end or in OnDisable.
    SceneObj<GamePanel>.SceneInstance.MuteGameSounds(true);
    SceneObj<GamePanel>.SceneInstance.Pause(false);
    // Stops the window's tool image from catching pointer events, so it cannot be dragged out
    // mid-repair.
    toolImage.BlockRaycast(false);

    craftButton.Play();

    //play repairing animation
    yield return new WaitUntil(() => craftButton.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);

    // Also passes at once if the hero has no active task.
    yield return new WaitUntil(() => hero.Entity.ActiveTask == null || hero.Entity.ActiveTask.IsCompleted);

    //play tool bar loading
    source = AudioSourceCreator.Create3DAudioSource();
    // A spatial blend of 0 plays the source as plain 2D sound regardless of its position.
    source.spatialBlend = 0;

    SingletonComponent<SoundManager>.Instance.PlaySound(source, B.gameSettings.soundSettings.repairSound);

    yield return UpdateSlider();

    // Update(0f) applies the new bool immediately, so the clip query below sees the transition it
    // starts.
    repairedAnimator.SetBool("isDone", true);
    repairedAnimator.Update(0f);
    var clips = repairedAnimator.IsInTransition(0) ? repairedAnimator.GetNextAnimatorClipInfo(0) : repairedAnimator.GetCurrentAnimatorClipInfo(0);

    // Waits for the length of the clip that setting isDone leads to on layer 0.
    yield return new WaitForSeconds(clips.Length > 0 ? clips[0].clip.length : 0f);

    //Reset and unlock soft lock fix
    craftButton.gameObject.SetActive(false);
    // The button stays disabled until LoadTool enables it for another tool.
    craftButton.Enable(false);
    craftButton.gameObject.SetActive(true);

    toolImage.RepairFrame(false);
    currentToolItemImage.RepairFrame(false);
    underButtonText.text = LC.T(chooseTool);
    repairedAnimator.SetBool("isDone", false);

    // Cleanup waits for the repair sound; a window closed before this point is cleaned up by
    // OnDisable instead.
    yield return new WaitWhile(() => source.isPlaying);

    Destroy(source.gameObject);
    source = null;

    toolImage.BlockRaycast(true);
    if (!MainMenuScene.TutorialSelected)
    {
      SceneObj<GamePanel>.SceneInstance.Pause(true);
    }
    SceneObj<GamePanel>.SceneInstance.MuteGameSounds(false);

    isRepairing = false;
  }

  /// <summary>
  /// Adds unscaledDeltaTime / updateTime to both sliders each frame until this window's slider
  /// reaches 1, so it runs even when Time.timeScale is zero. For example, from 0.4 with updateTime
  /// 2 it gains 0.5 per second and finishes after about 1.2 seconds.
  /// </summary>
  private IEnumerator UpdateSlider()
  {
    bool repaired = false;

    float time = 0;

    while (time <= updateTime && toolImage.SliderValue < 1)
    {
      if (toolImage.SliderValue > repairedSliderValue && !repaired)
      {
        repaired = true;
      }

      toolImage.IncreaseSlider(Time.unscaledDeltaTime / updateTime);
      currentToolItemImage.IncreaseSlider(Time.unscaledDeltaTime / updateTime);

      yield return null;
    }
  }
}
