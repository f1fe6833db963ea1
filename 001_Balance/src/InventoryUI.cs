/*
 * Inventory window for the selected hero, showing its items pool, equipment window, name,
 * full-length art and first perk. Awake subscribes to selection changes and caches one Text per
 * child of the stats panel, and OnDestroy removes that subscription. Start draws two connector
 * lines to the back button and then shows the current character. Each selection change hides the
 * old pool and equipment window before showing the new hero, so the old subscriptions are removed
 * first.
 */
using Balance;
using UnityEngine;
using UnityEngine.UI;
using System;

public class InventoryUI : ControlModal
{
	[SerializeField]
	private PerkUI perk;
	
	[SerializeField]
	private RectTransform stats;
	
	[SerializeField]
	private ItemsPoolUI itemsPoolUI;

	[SerializeField]
	private RectTransform back;

	[SerializeField]
	private Text inventoryLabel;
	
	[SerializeField]
	private Text            characterName;
	
	[SerializeField]
	private EquipmentWindow equipmentWindow;

	[SerializeField]
	private Image character2D;
	
	[SerializeField]
	private Image character2DLight;

	private GameObject line1;
    private GameObject line2;

	private Text[] statTexts;

	private CharacterEntity CurrentHero { get; set; }

	protected override void Awake()
	{
		base.Awake();
        inventoryLabel.text = LC.T("inventory_label");
	    SceneObj<CharacterMoveController>.SceneInstance.OnChangeSelection += ChangeSelection;
	    // One Text is cached per child of the stats container, taken from the first Text in that
	    // child.
	    int statsCount = stats.childCount;
		statTexts = new Text[statsCount];
		for (int i = 0; i < statsCount; i++)
		{
			statTexts[i] = stats.GetChild(i).GetComponentInChildren<Text>();
		}
    }

    private Transform backgroundDarkParent;

    protected override Transform BackgroundDarkParent
    {
        get
        {
            backgroundDarkParent = backgroundDarkParent ?? FindObjectOfType<GamePanel>().transform;
            return backgroundDarkParent;
        }
    }

    void Start()
    {
		// Sorting order 1 draws this canvas above default-ordered canvases.
		GetComponent<Canvas>().sortingOrder = 1;
		RectTransform backButton = (RectTransform)back.transform;	
		RectTransform InventoryRect = (RectTransform)SceneObj<GamePanel>.SceneInstance.InventoryButton.transform;
		RectTransform DrumRect = (RectTransform)SceneObj<GamePanel>.SceneInstance.Drum.transform;
		
		// The inventory-button line starts at half that button's width and ends at half the back
		// button's width; the drum line starts at offset 0.
		line2 = SceneObj<GamePanel>.SceneInstance.ConnectCirclesByLine(InventoryRect, backButton, 
			InventoryRect.rect.width/2, backButton.rect.width/2);
		
		line1 = SceneObj<GamePanel>.SceneInstance.ConnectCirclesByLine(DrumRect, backButton, 
			0, backButton.rect.width / 2);
    
		// Sibling index 0 draws both lines behind their siblings.
		line1.transform.SetSiblingIndex(0);
		line2.transform.SetSiblingIndex(0);
		
		Show(SceneObj<CharacterMoveController>.SceneInstance.CurrentCharacter);
    }

    private void ChangeSelection(Hero hero)
    {
        // Hiding first makes the equipment window drop its subscription to the previous hero's
        // ammunition before Show subscribes again.
        itemsPoolUI.Hide();
        equipmentWindow.Hide();

        Show(hero);
    }

    private void Show(Hero hero) 
    {
        itemsPoolUI.Show(hero.ItemsPool, hero.ItemsPool.Capacity);
        equipmentWindow.Show(hero);
		CurrentHero = hero.Entity;
        characterName.text = LC.T("name_in_inventory", System.Environment.NewLine, CurrentHero.Description.Caption);
        // The light sprite is set only when the main 2D image exists.
        if (character2D != null)
        {
            character2D.sprite = (Sprite)CurrentHero.Description.fullLengthIcon;
            character2DLight.sprite = (Sprite)CurrentHero.Description.fullLengthIconLight;
        }
		// Only the first perk is shown; a hero with no perks hides the perk view.
		if (CurrentHero.Description.perks != null && CurrentHero.Description.perks.Length > 0)
		{
			perk.gameObject.SetActive(true);
			perk.Ctor(CurrentHero.Description.perks[0]);
		}
		else
		{
			perk.gameObject.SetActive(false);
		}
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.inventoryCloseSound);
        itemsPoolUI.Hide();
        equipmentWindow.Hide();
        // The selection handler is removed together with the destroyed window, and both connector
        // lines are destroyed because they live outside it.
        SceneObj<CharacterMoveController>.SceneInstance.OnChangeSelection -= ChangeSelection;
	    Destroy(line1);
	    Destroy(line2);
	}

    protected override void DoClose()
    {
		SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.buttonClickSound);
		base.DoClose();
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

    public void OnCloseButton()
    {
        SceneObj<GamePanel>.SceneInstance.ShowInventory();
    }
}
