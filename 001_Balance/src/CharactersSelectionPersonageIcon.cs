/*
 * One character icon on the selection screen. Init stores the character, wires the button and
 * fills the tooltip with unlock progress. Update then polls availability every frame, switching
 * the icon between its locked and unlocked looks and enabling the tooltip only while locked. Hover
 * raises the icon's draw order and lights the highlight, and pointer exit restores the saved
 * sibling index.
 */
using System;
using System.Linq;
using Balance;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharactersSelectionPersonageIcon : MonoBehaviour,
	IEventSystemHandler,
	IPointerEnterHandler,
	IPointerExitHandler
{
	/// <summary>
	/// Both sprites are copied from the character description in Init.
	/// </summary>
	[SerializeField, HideInInspector]
	private Sprite unlockedIcon;

	[SerializeField, HideInInspector]
	private Sprite lockedIcon;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private GameObject padlockIcon;

	[SerializeField]
	private GameObject selected;
	
	[SerializeField]
	private Sprite unelectedBack;
	
	[SerializeField]
	private Sprite electedBack;
	
	[SerializeField]
	private Image back;
	
	[SerializeField]
	private Button button;
	
	[SerializeField]
	private AudioClip clickSound;
	
	[HideInInspector]
	public CharacterDescription currentCharacter;
	
	private Vector3 dragStartPosition;
	
	private GameObject fakeObj;
	
	[SerializeField, HideInInspector]
	private DragableObject dragableObject;
	
	private UniversalTooltip tooltip;
	
	private bool dragging;
	
	private bool mouseAbove;
	
	private int siblingIndex;
	
	/// <summary>
	/// Set by clicking, unlike the hover highlight, which OnPointerExit clears unless this is set.
	/// </summary>
	private bool isSelected;

	/// <summary>
	/// When true, the icon counts as available regardless of settings and achievements.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool isAvailable;

	#region Methods
	
	#region Properties

	/// <summary>
	/// Looked up once among the children, inactive ones included, and then cached.
	/// </summary>
	private DragableObject DragableObj
	{
		get
		{
			if (this.dragableObject == null)
			{
				this.dragableObject = this.gameObject.GetComponentInChildren<DragableObject>(true);
			}

			return this.dragableObject;
		}
	}

	private UniversalTooltip Tooltip
	{
		get
		{
			if (this.tooltip == null)
			{
				this.tooltip = this.GetComponent<UniversalTooltip>();
			}

			return this.tooltip;
		}
	}

	/// <summary>
	/// Setting it also shows or hides the selected marker, so the marker follows the flag.
	/// </summary>
	public bool IsSelected
    {
	    get
	    {
		    return this.isSelected;
	    }
	    set
	    {
		    this.selected.SetActive(value);
		    this.isSelected = value;
	    }
    }
    public bool IsAvailable
    {
	    get
	    {
		    if (this.isAvailable)
		    {
			    return true;
		    }

		    // Otherwise available only if the settings allow achievement unlocks, a character is
		    // set, and it either needs no achievement or the SDK reports it earned.
		    return !B.gameSettings.DontUnlockByAchievements
		           && this.currentCharacter != null
		           && (this.currentCharacter.UnlockAchievement == null || SDK.Instance.GetAchievement(this.currentCharacter.UnlockAchievement));
	    }
	    set
	    {
		    this.isAvailable = value;
	    }
    }
    /// <summary>
    /// Keyed on the draggable flag: when that already matches, it returns early and the sprite,
    /// padlock and button are left untouched.
    /// </summary>
    private bool Unlock
    {
	    set
	    {
		    if (this.DragableObj.isDraggable == value)
		    {
			    return;
		    }

		    this.DragableObj.isDraggable = value;
		    this.icon.sprite = value ? this.unlockedIcon : this.lockedIcon;
		    this.padlockIcon.transform.SetActive(!value);
		    this.button.interactable = value;
	    }
    }

    #endregion

    #region MonoBehaviour

	public void Init(CharacterDescription character, Action action)
	{
		this.lockedIcon = character.lockedIcon;
		this.unlockedIcon = character.icon;
		this.currentCharacter = character;
		// Each Init adds another listener; the caller's action runs before the icon marks itself
		// selected.
		this.button.onClick.AddListener(() =>
		{
			action();
			this.SelectAction();
		});
		// If the draggable flag is already false, this returns early and the locked sprite is not
		// applied until availability changes.
		this.Unlock = false;
		if (SingletonBalanceObject<GameSettings>.Instance.DontUnlockByAchievements)
		{
			this.Tooltip.textKey = "character_locked_in_beta".T();
		}
		else
		{
			int neededValue = 0;
			int currentValue = 0;
			SDK sdk = SDK.Instance;
			// Progress is read from the first achievement condition only; without one, both values
			// stay 0.
			if (character.UnlockAchievement != null 
				&& character.UnlockAchievement.Conditions.Any()
				&& character.UnlockAchievement.Conditions[0] != null)
			{
				currentValue = sdk.GetStat(character.UnlockAchievement.Conditions[0].GetStat());
				neededValue = character.UnlockAchievement.Conditions[0].GetConditionValue();
			}

			// The translated achievement name serves as a format string, so current 3 and needed
			// 10 fill slots {0} and {1}.
			this.Tooltip.textKey = character.UnlockAchievement != null
				? string.Format(character.UnlockAchievement.name.T(),
				currentValue, neededValue)
				: string.Empty;
		}

		// Reads the field, not DragableObj, so the drag hook is attached only if the reference is
		// already set.
		if (this.dragableObject != null)
		{
			this.dragableObject.beginDragAction = this.SetDrag;
		}
	}

	public void Select(bool isSelect)
	{
		this.selected.transform.SetActive(isSelect);
    }

	private void SelectAction()
	{
		this.IsSelected = true;
	}

	public void RemoveSelection()
	{
		this.IsSelected = false;
	}

	public void Elect()
	{
		this.back.sprite = this.electedBack;
	}

	public void Unelect()
	{
		this.back.sprite = this.unelectedBack;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.mouseAbove = true;
		// Saved so OnPointerExit can put the icon back at this position.
		this.siblingIndex = this.gameObject.transform.GetSiblingIndex();
		// With nothing dragged, the parent and then the icon move last so they draw above their
		// siblings.
		if (eventData.pointerDrag == null)
		{
			this.gameObject.transform.parent.SetAsLastSibling();
			this.gameObject.transform.SetAsLastSibling();
		}
		else
		{
			var characterPanel = eventData.pointerDrag.gameObject.GetComponentInParent<CharactersSelectionPersonageIcon>();
			if (characterPanel != null)
			{
				// While another icon is dragged, this one rises only under a different parent with
				// a different character; the dragged icon is then raised above it.
				if (characterPanel.transform.parent != this.gameObject.transform.parent
					&& characterPanel.currentCharacter != this.currentCharacter)
				{
					this.gameObject.transform.SetAsLastSibling();
				}

				characterPanel.transform.SetAsLastSibling();
			}
			else
			{
				this.gameObject.transform.SetAsLastSibling();
			}
		}

		// Locked icons still reorder but get no hover highlight.
		if (!this.IsAvailable)
		{
			return;
		}

		this.selected.SetActive(true);
	}

	/// <summary>
	/// Hooked to drag start in Init, raising the parent and icon above their siblings.
	/// </summary>
	private void SetDrag()
	{
		this.gameObject.transform.parent.SetAsLastSibling();
		this.gameObject.transform.SetAsLastSibling();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.mouseAbove = false;
		this.gameObject.transform.SetSiblingIndex(this.siblingIndex);
		if (!this.IsAvailable)
		{
			return;
		}

		if (!this.isSelected)
		{
			this.selected.SetActive(false);
		}

		this.dragging = false;
	}

	public void OnPointerDown(BaseEventData eventData)
	{
	}

    /// <summary>
    /// Polling availability each frame lets an achievement earned while the screen is open unlock
    /// the icon without a new Init.
    /// </summary>
    private void Update()
    {
	    this.Unlock = this.IsAvailable;
	    this.Tooltip.enabled = !this.IsAvailable;
	    // The click sound plays on a left press while hovered, for locked icons too.
	    if (Input.GetMouseButtonDown(0)
			&& this.mouseAbove 
			&& this.clickSound != null)
		{
			SoundManager.StaticPlaySound(this.clickSound); 
		}
    }

    #endregion Behaviour

	#endregion Methods
}
