/*
 * A modal window that shows the squad's shared items as a horizontally scrolling grid, with a row
 * of hero icons beside it. Init removes any old icons and pool subscriptions, then builds one icon
 * per slot and subscribes to each present hero's item pool so that pool changes call ItemsRefresh.
 * UpdateItems rebuilds the whole grid and then reassigns CurrentColumn, which clamps the scroll
 * and moves the content by whole grid cells. Starting an item drag highlights use-item places on
 * living heroes. Each dead hero's icon gets a random sprite drawn from a pool without replacement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Balance;

public class CommonInventory : ControlModal
{
	[SerializeField]
	private float                 scrollStep = 0.5f;
	[SerializeField]
	private Text                  inventoryLabel;
	[SerializeField]
	private GameObject            ItemImageContent;
	[SerializeField]
	private ItemImage             ItemImage;
	[SerializeField]
	private ScrollRect            scrollRect;
	[SerializeField]
	private GridLayoutGroup       grid;
	[SerializeField]
	private GameObject            characterIconsContainer;
	[SerializeField]
	private CharacterIconInventory characterIcon;
	[SerializeField]
	private int                   characterSlotsCount = 3;
	[SerializeField]
	private Button                leftArrowButton;
	[SerializeField]
	private Button                rightArrowButton;
	[SerializeField]
	private Image                 darkLeftArrow;
	[SerializeField]
	private Image                 darkRightArrow;
	[SerializeField]
	private LoadingImagesList     deadCharacterIcons;

	private ItemsPool             pool;
	private int                   currentColumn;
	/// <summary>
	/// One icon per slot, in squad order; Init destroys and rebuilds the list.
	/// </summary>
	private List<CharacterIconInventory> characterIcons = new List<CharacterIconInventory>();
	private List<ItemImage>       items              = new List<ItemImage>();
	/// <summary>
	/// The grid fills 4 rows, and 10 columns are visible at once; MaxColumn and CalcScrollStep both
	/// depend on these numbers.
	/// </summary>
	private int                   rowCount           = 4;
	private int                   columnCountOnScreen = 10;
	/// <summary>
	/// Dead-character sprites not yet handed out; GetDeadImage takes from this list and refills it
	/// when it is empty.
	/// </summary>
	private List<Sprite>          freeImages         = new List<Sprite>();
	/// <summary>
	/// Icons that already received a dead sprite, so Update assigns one only once per icon.
	/// </summary>
	private List<CharacterIconInventory> alreadyDeadCharacter = new List<CharacterIconInventory>(); 
	/// <summary>
	/// Each closure removes ItemsRefresh from one hero's pool, so all subscriptions can be dropped
	/// before resubscribing or on destroy.
	/// </summary>
	private List<System.Action>   poolUnsubscribers  = new List<System.Action>();

	private int MaxColumn
	{
		get
		{
			// last column is not on screen, but it may be not full, so we take into account remainder
			var column = items.Count / rowCount - columnCountOnScreen;
			// With 45 items: 45/4 = 11, minus 10 gives 1, and the remainder 1 raises it to 2, so
			// the grid can scroll two columns; 40 items give 0.
			if (items.Count % rowCount > 0) column++;
			return Mathf.Max(0, column);
		}
	}

	private int CurrentColumn
	{
		get { return currentColumn; }
		set
		{
			// The value is clamped to 0..MaxColumn, and the content is shifted left by that many
			// cell widths; with a cell width of 100, column 2 gives x = -200.
			currentColumn = Mathf.Clamp(value, 0, MaxColumn);			
			ItemImageContent.transform.CastTo<RectTransform>().anchoredPosition =
				new Vector3(-currentColumn * grid.cellSize.x, 0);
			UpdateArrows();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		inventoryLabel.text = LC.T("inventory_label");

		// The dead-icon pool must be filled before Init, because the icons built there may later
		// ask GetDeadImage for sprites.
		LoadDeadCharacterIcons();
		Init();
	}

	private void LoadDeadCharacterIcons()
	{
		if (deadCharacterIcons != null && deadCharacterIcons.images.Any())
		{
			foreach (var icon in deadCharacterIcons.images)
			{
				freeImages.Add(icon);
			}
		}
	}

	private Sprite GetDeadImage()
	{
		// Returns null when no dead sprites are configured; otherwise an exhausted pool is
		// refilled, so sprites repeat only after every one has been used.
		if (deadCharacterIcons == null || !deadCharacterIcons.images.Any())
		{
			return null;
		}
		if (!freeImages.Any())
		{
			LoadDeadCharacterIcons();
		}
		var num = R.game.random.Range(0, freeImages.Count - 1);
		var image = freeImages[num];
		// Removing the chosen sprite keeps two dead heroes from getting the same sprite while
		// others remain.
		freeImages.RemoveAt(num);
		return image;
	}


	private void Init()
	{
		// Old handlers are removed first, so repeated Init calls don't leave ItemsRefresh
		// subscribed twice on the same pool.
		UnsubscribeItemsPools();
	    if (characterIcons.Count > 0)
	    {
	        // Icons are destroyed immediately, so they are gone before the new ones are parented
	        // to the same container.
	        for (int i = characterIcons.Count - 1; i >= 0; i--)
	        {
	            DestroyImmediate(characterIcons[i].gameObject);
	        }
	        characterIcons.Clear();
	    }
		ReadOnlyCollection<CharacterEntity> heroes = R.game.world.squad.Heroes;
		// At least characterSlotsCount icons are made; with 2 heroes and 3 slots, the third icon
		// is an empty slot, as is any hero not in the squad.
		for (int i = 0; i < Math.Max(heroes.Count, characterSlotsCount); i++)
		{
			bool isEmptySlot = i >= heroes.Count || !heroes[i].IsInSquad;
			AddHeroIcon(isEmptySlot ? null : (Hero)heroes[i].Instance);
		}
		UpdateItems();
	}

	private void AddHeroIcon(Hero character)
	{
		var icon = Instantiate(characterIcon);
		icon.transform.SetParent(characterIconsContainer);
		icon.transform.position = Vector3.zero;
        icon.transform.localScale = Vector3.one;
		characterIcons.Add(icon);

		if (character == null)
		{
			// Empty slots get a null character and no callbacks, and no pool subscription is made.
			icon.Ctor(null, null, null, null);
			return;
		}

		// subscribe character items update
		var pool = character.ItemsPool.Pool;
		pool.OnItemsPoolChanged += ItemsRefresh;
		// The closure captures this hero's pool, so the later unsubscribe removes the handler from
		// the same pool it was added to.
		poolUnsubscribers.Add(() => pool.OnItemsPoolChanged -= ItemsRefresh);

		icon.Ctor(character, UpdateAction, ItemImageDragBegin, ItemImageDragEnd);
	}

	private void UnsubscribeItemsPools()
	{
		foreach (var unsubscribe in poolUnsubscribers)
		{
			unsubscribe();
		}
		poolUnsubscribers.Clear();
	}

	public void AddHeroIconInventory(Hero character)
	{
	    // Fills the first empty slot; LINQ First throws InvalidOperationException when every slot
	    // already has a character.
	    var freeIcon = characterIcons.First(icon => icon.CurrentCharacter == null);
		freeIcon.Ctor(character, UpdateAction, ItemImageDragBegin, ItemImageDragEnd);
		LogModule<LogModuleConfigs.UISystem>.i("Hero {0} added to inventory.", new object[] {  character.Entity.name});
	}

	/// <summary>
	/// Counts columns, rounding up; with 48 items there are 12 columns, 2 beyond the 10 visible, so
	/// the step is 1/2 = 0.5. Ten or fewer columns give 1.
	/// </summary>
	private float CalcScrollStep(int itemsCount)
	{		
		var column = itemsCount / rowCount;
		if(itemsCount % rowCount > 0) column++;
		if(column <= columnCountOnScreen) return 1f;

		return 1f / (column - columnCountOnScreen);
	}

	public void UpdateIconsOutwearPlace()
	{
		foreach (CharacterIconInventory characterIconInventory in characterIcons)
		{
			characterIconInventory.UpdateOutwearPlace();
		}
	}

	public void UpdateItems()
	{		
		items.Clear();

		// Destroying each Place also destroys its item image through InventoryPlace.OnDestroy.
		ItemImageContent.transform.DestroyAllChildren();

		foreach (var hero in R.game.world.squad.Heroes)
		{
			var ammo = hero.Ammo;
			// Tool weapons flagged not to show in the tools window are listed from each hero's
			// ammunition, with that ammunition passed so the image knows its source.
			if (ammo.ToolItem != null && ammo.ToolItem.item is ToolWeapon &&
			    !(ammo.ToolItem.item as ToolWeapon).showInToolsWindow)
				AddImage(ammo.ToolItem, ammo);
		}

		foreach (var item in R.game.world.squad.Items.ReadableItems)
		{
			// Squad items skip tool weapons that belong in the tools window, and items with zero
			// amount.
			if (item.item is ToolWeapon && (item.item as ToolWeapon).showInToolsWindow || item.Amount == 0)
				continue;

			AddImage(item);
		}

		// Assigning the property to itself clamps the scroll to the new MaxColumn and repositions
		// the content and arrows after the item count changes.
		CurrentColumn = CurrentColumn;
	}

	public void ItemsRefresh(ReadOnlyCollection<ItemInstance> readItems)
	{
		// Pool events are ignored unless this window is the panel's current window;
		// EnableInventory sets that window before rebuilding.
		if (ItemImageContent == null || !(SceneObj<GamePanel>.SceneInstance.CurrentWindow is CommonInventory))
			return;

		UpdateItems();
	}

	private ItemImage AddImage(ItemInstance instance, Ammunition ammo = null)
	{
		// Images are bound to the currently selected character's items pool, so no image is added
		// while no character is selected.
		if (SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter == null)
			return null;

		// Each image sits inside its own Place object, whose InventoryPlace holds the image, so
		// the image is destroyed along with its place.
		var place = new GameObject("Place", typeof(RectTransform), typeof(InventoryPlace));
		place.SetParent(ItemImageContent);
		place.transform.position = Vector3.zero;

		var image = Instantiate(ItemImage);
		var inventoryPlace = place.gameObject.GetComponent<InventoryPlace>();
		inventoryPlace.imageInstance = image.gameObject;
		image.SetParent(place);
		image.transform.position = Vector3.zero;
		image.Init(instance, SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter.ItemsPool, ammo, true, true);
		image.OnBeginDragAction = ItemImageDragBegin;
		image.OnEndDragAction = ItemImageDragEnd;
		image.UpdateAction = delegate
		{
			ItemsRefresh(R.game.world.squad.Items.ReadableItems);
		};
		image.UpdateSlider(0);
		image.IsNew = instance.isNew;

		items.Add(image);
		return image;
	}

	private void UpdateAction()
	{
		ItemsRefresh(R.game.world.squad.Items.ReadableItems);
		UpdateIconsOutwearPlace();
	}

	private void ItemImageDragBegin(Balance.Item item)
	{
		ShowCharactersItemPlace(item, true);
	}

	public void ItemImageDragEnd(Balance.Item item)
	{
		ShowCharactersItemPlace(item, false);
	}

	private void ShowCharactersItemPlace(Item item, bool show)
	{
		// Returns for outerwear and for items with no UseTask, so only non-outerwear items that
		// have a UseTask highlight hero places.
		if (item.UseTask == null && !(item is Outerwear) || item is Outerwear)
		{
			return;
		}
		foreach (CharacterIconInventory characterIconInventory in characterIcons)
		{
			// Empty slots and fallen heroes are left unchanged.
			if (!(characterIconInventory.CurrentCharacter == null) && !characterIconInventory.CurrentCharacter.IsFallen)
			{
				characterIconInventory.ShowUseItemPlace = show;
			}
		}
	}

	private  void UpdateArrows()
	{
		EnableArrowButton(leftArrowButton, CurrentColumn > 0);
		EnableArrowButton(rightArrowButton, CurrentColumn < MaxColumn);
	}

	private void EnableArrowButton(Button arrow, bool enable)
	{
	    arrow.interactable = enable;
		// Both dark overlays are updated from both buttons on every call, so one call after the
		// other leaves both overlays in step.
		darkLeftArrow.gameObject.SetActive(!leftArrowButton.interactable);
		darkRightArrow.gameObject.SetActive(!rightArrowButton.interactable);
	}

	public void ScrollLeftClick()
	{
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		CurrentColumn -= 1;
	}

	public void ScrollRightClick()
	{
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		// The step is recomputed from the current item count before moving one column right.
		scrollStep = CalcScrollStep(items.Count);
		CurrentColumn += 1;
	}

	protected override void OnDestroy()
	{
		// Pool subscriptions are removed here, so destroyed windows don't receive item events.
		UnsubscribeItemsPools();
		base.OnDestroy();
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.inventoryCloseSound);
	}

	protected override void DoClose()
	{
		// Entries whose image is null are skipped.
		for (int i = items.Count - 1; i >= 0; i--)
		{
			if (items[i] != null && items[i].gameObject != null)
			{
				items[i].OnClose();
			}
		}
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		base.DoClose();
		OnCloseButton();
	}

	public void OnCloseButton()
	{
		SceneObj<GamePanel>.SceneInstance.ShowInventory();
	}

	protected override System.Action OnBackButton(Transform parent)
	{
		return OnCloseButton;
	}
	
	public override bool OnBackButton()
	{
		OnCloseButton();
		return true;
	}

	public void EnableInventory(bool enable)
	{
		// Enabling a window that is already active does nothing, so the grid is not rebuilt twice.
		if (enable && gameObject.activeInHierarchy)
			return ;

		gameObject.SetActive(enable);

		if (enable)
		{
			if (!MainMenuScene.TutorialSelected)
			{
				SceneObj<GamePanel>.SceneInstance.Pause(true);
			}
			// Setting the current window lets ItemsRefresh respond to pool changes while the
			// window is open.
			SceneObj<GamePanel>.SceneInstance.CurrentWindow = SceneObj<GamePanel>.SceneInstance.inventoryWindow;
			UpdateItems();
			// Each opening starts scrolled fully left.
			CurrentColumn = 0;
		}
		else
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				items[i].OnClose();
			}
			foreach (CharacterIconInventory characterIconInventory in characterIcons)
			{
				if (characterIconInventory != null)
				{
					characterIconInventory.OnClose();
				}
			}
			// Closing clears the new flag on every squad item, so new markers appear only until
			// the first time the window closes.
			foreach (var item in R.game.world.squad.Items.ReadableItems)
			{
				item.isNew = false;
			}
			if (!MainMenuScene.TutorialSelected)
			{
				SceneObj<GamePanel>.SceneInstance.Pause(false);
			}
			SceneObj<GamePanel>.SceneInstance.CurrentWindow = null;
		}
	}

	private void Update()
	{
		// Runs every frame: empty slots are reset, and a dead hero's icon gets a dead sprite once.
		foreach (CharacterIconInventory icon in characterIcons)
		{
			CharacterIconInventory localIcon = icon;

			if (icon.CurrentCharacter == null)
			{
				icon.Ctor(null, null, null, null);
				continue;
			}

			if (!icon.CurrentCharacter.IsDead || alreadyDeadCharacter.Contains(localIcon))
				continue;

			icon.SetDeadImage(GetDeadImage());
			alreadyDeadCharacter.Add(localIcon);
		}
	}
}
