/*
 * Shows one tool slot, with its icon, broken overlay, durability slider and normal, repair and
 * selection frames, and lets the player click it or drag a copy of it. A drag spawns a
 * fakeDragItem copy that follows the pointer while this slot's CanvasGroup stops blocking
 * raycasts, so drop targets such as RepairWindow.OnDrop receive it. Ending the drag destroys the
 * copy. Owners hook in through the OnClick, SetCurrentItem, ResetWindow and SelectionAction
 * callbacks. The click and drag handlers do nothing while RepairWindow.isRepairing is set.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;


using UniLinq;

public class ToolItemImage : MonoBehaviour,
                                IDragHandler,
                                IPointerEnterHandler,
                                IPointerExitHandler,
                                IBeginDragHandler,
                                IEndDragHandler
{
  [SerializeField] private CanvasGroup group;

  [SerializeField] private Image icon;
  [SerializeField] private Image iconDark;
  [SerializeField] private Image sliderImage;

  [SerializeField] private Slider slider;

  [SerializeField] private Image frame;
  [SerializeField] private Image frameRepair;
  [SerializeField] private Image frameSelection;

  [SerializeField] private Image brokenIcon;

  /// <summary>
  /// True for the copy inside the repair window; dragging that copy empties the window instead of
  /// selecting the tool.
  /// </summary>
  [SerializeField] private bool isInRepairWindow = false;
  [SerializeField] private Image inUseIcon;
  [SerializeField] private TutorialTooltipPlace tooltipPlace;

  public System.Action OnClick;
  public System.Action<ToolItemImage> SetCurrentItem;
  /// <summary>
  /// Set by RepairWindow.LoadTool to its Reset.
  /// </summary>
  public System.Action ResetWindow;
  public System.Action SelectionAction;

  private bool isMouseOver = false;
  private bool isInUse = false;

  /// <summary>
  /// The setter also shows or hides the in-use icon; an in-use tool cannot be dragged and is
  /// refused by RepairWindow.OnDrop.
  /// </summary>
  public bool IsInUse
  {
    get { return isInUse; }
    set
    {
      inUseIcon.gameObject.SetActive(value);
      isInUse = value;
    }
  }

  /// <summary>
  /// Read from the static flag, so every slot is blocked at once during a repair.
  /// </summary>
  public bool IsBlocked
  {
    get
    {
      return RepairWindow.isRepairing;
    }
  }

  /// <summary>
  /// Prefab for the copy that follows the pointer; fakeObj holds the live copy, and no new drag
  /// begins while it exists.
  /// </summary>
  [SerializeField] private ToolItemImage fakeDragItem;
  [HideInInspector]
  public GameObject dragParent;
  private ToolItemImage fakeObj;
  private ItemInstance item;
  public ItemInstance Item
  {
    get { return item; }
  }

  [SerializeField] private float fadeTime = 2f;
  [SerializeField] private float dissapiarFadeTime = 1f;

  public Transform Parent
  {
    get { return transform.parent; }
    set { transform.SetParent(value); }
  }

  private Vector3 previousPos;
  private Transform previousParent;

  private bool isDragging = false;

  /// <summary>
  /// Expects a DescriptionToolTip on the same object; the tooltip starts with the empty-cell text.
  /// </summary>
  private void Awake()
  {
    GetComponent<DescriptionToolTip>().Text = LC.T("empty_cell");
  }

  /// <summary>
  /// A null item still hides the selection frame but leaves icons and frames as they were; Reset is
  /// what empties the slot.
  /// </summary>
  public void Init(ItemInstance curItem)
  {
    item = curItem;
    if (tooltipPlace != null && curItem != null)
    {
      tooltipPlace.placeName = "tool_" + curItem.item.name;
    }
    if (frameSelection != null)
    {
      frameSelection.gameObject.SetActive(false);
    }

    if (item == null)
    {
      return;
    }
    icon.sprite = (item.item as ToolWeapon).repairIcon;
    iconDark.sprite = (item.item as ToolWeapon).repairIconBroken;

    brokenIcon.gameObject.SetActive(true);
    iconDark.gameObject.SetActive(true);
    GetComponent<DescriptionToolTip>().Text = item.item.FullDescription;

    // Ends true when the recipe is empty or when any ingredient is short in squad stock; in either
    // case no repair frame is shown.
    bool isRepaired = false;

    var repairTask = (item.item as ToolWeapon).GetRepairRecipe(null).ToList();

    if (repairTask.Count == 0)
    {
      isRepaired = true;
    }

    for (int i = 0; i < repairTask.Count; i++)
    {
      var currentItem = repairTask[i];
      var inStockItemsList = R.game.world.squad.Items.ReadableItems.FindAll(itemC => itemC.item == currentItem.item);
      int totalItemAmount = inStockItemsList.Sum(itemC => itemC.Amount);

      if (!isRepaired)
      {
        isRepaired =  totalItemAmount < currentItem.Amount;
      }
    }

    // The repair frame shows only if every ingredient is in stock and durability is below max; for
    // example, needing 3 tape, holding 3 and having a damaged tool turns it on.
    RepairFrame(!isRepaired && item.Durability < item.item.maxDurability);

    slider.value = (float)(item.Durability / item.item.maxDurability);
  }

  public void UpdateSlider(float value)
  {
    slider.value = value;
  }

  public void IncreaseSlider(float value)
  {
    slider.value += value;
  }

  public float SliderValue
  {
    get { return slider.value; }
  }

  public void OnItemClick()
  {
    if (IsBlocked)
    {
      return;
    }

    if (SetCurrentItem != null)
    {
      SetCurrentItem(this);
    }

    Selection();

    if (OnClick != null)
    {
      OnClick();
    }
  }

  public void OnBeginDrag(PointerEventData eventData)
  {
    if (IsBlocked)
    {
      return;
    }

    if (item == null || isInUse || fakeObj != null)
    {
      return;
    }

    // Lets raycasts pass through this slot, so the drop lands on whatever lies under the pointer.
    group.blocksRaycasts = false;

    fakeObj = Instantiate(fakeDragItem);
    var fakeItem = fakeObj.gameObject.GetComponent<ToolItemImage>();
    // The copy gets its own Init, so it shows the same icon, frames and slider as this slot.
    fakeItem.Init(item);

    isDragging = true;

    // Dragging from the repair window clears it through ResetWindow and skips selection; the copy
    // is parented next to this slot.
    if (isInRepairWindow)
    {
      fakeObj.SetParent(gameObject.transform.parent);
      fakeObj.transform.position = transform.position;
      if (ResetWindow != null)
      {
        ResetWindow();
      }

      return;
    }

    fakeObj.SetParent(dragParent);
    fakeObj.transform.position = transform.position;

    if (SetCurrentItem != null)
    {
      SetCurrentItem(this);
    }

    Selection();
  }

  public void OnDrag(PointerEventData eventData)
  {
    if (IsBlocked)
    {
      return;
    }

    if (fakeObj == null || isInUse)
    {
      return;
    }

    // The copy is placed at the pointer's screen position each drag event.
    fakeObj.transform.position = eventData.position;
  }

  public void OnEndDrag(PointerEventData eventData)
  {
    if (IsBlocked)
    {
      return;
    }

    if (isInUse)
    {
      return;
    }

    // Raycasts come back on and the copy is removed, whatever the drop target did.
    group.blocksRaycasts = true;

    if (fakeObj != null)
    {
      Destroy(fakeObj.gameObject);
    }

    SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);

    isDragging = false;
  }

  public void BlockRaycast(bool block)
  {
    group.blocksRaycasts = block;
  }

  public void Reset()
  {
    item = null;
    if (frameSelection != null)
    {
      frameSelection.gameObject.SetActive(false);
    }

    frameRepair.gameObject.SetActive(false);
    frame.gameObject.SetActive(true);
    brokenIcon.gameObject.SetActive(false);
    iconDark.gameObject.SetActive(false);
    slider.value = 0f;

    GetComponent<DescriptionToolTip>().Text = LC.T("empty_cell");
  }

  /// <summary>
  /// Losing focus mid-drag ends the drag here; OnEndDrag never reads its event data, so the null
  /// argument is not dereferenced.
  /// </summary>
  private void OnApplicationFocus(bool hasFocus)
  {
    if (!hasFocus && isDragging)
    {
      OnEndDrag(null);
    }

  }

  /// <summary>
  /// The repair frame and the normal frame are never shown together.
  /// </summary>
  public void RepairFrame(bool enable)
  {
    frameRepair.gameObject.SetActive(enable);
    frame.gameObject.SetActive(!enable);
  }

  private void Selection()
  {
    if (SelectionAction != null)
    {
      SelectionAction();
    }

    if (frameSelection != null)
    {
      frameSelection.gameObject.SetActive(true);
    }
  }

  public void Unselect()
  {
    if (frameSelection != null)
    {
      frameSelection.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Plays the click sound on a left or right mouse press while the pointer is over a slot that
  /// holds an item.
  /// </summary>
  private void Update()
  {
    if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
    {
      if (isMouseOver && item != null)
      {
        SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
      }
    }
  }

  /// <summary>
  /// Destroys a leftover drag copy so it does not outlive a disabled slot.
  /// </summary>
  private void OnDisable()
  {
    if (fakeObj != null)
    {
      Destroy(fakeObj.gameObject);
    }
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    isMouseOver = true;
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    isMouseOver = false;
  }
}
