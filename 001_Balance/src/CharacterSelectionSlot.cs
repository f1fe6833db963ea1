/*
 * Drives one slot of a character selection screen; a slot is either free or locked and can hold
 * one character. Init sets the slot's look and wires the select and portrait buttons to callbacks
 * passed in by the caller. Characters arrive by drag and drop through OnDrop, which reports the
 * choice through the stored elect callback. SetCharacter and RemoveCharacter switch the slot
 * between showing a character and showing the free placeholder.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class CharacterSelectionSlot : MonoBehaviour, IDropHandler, IPointerDownHandler
{
	[SerializeField] TranslateText characterName;
	[SerializeField] Image characterImage;
    [SerializeField] Image characterImageLight;
	[SerializeField] Image characterImageFree;
	[SerializeField] Image characterImageLocked;
    [SerializeField] private CustomButton selectButton;
    [SerializeField] private Button characterButton;

    [SerializeField]
    Image padlock;

    [SerializeField] private GameObject light;

	[SerializeField] private AudioClip clickSound;

    [HideInInspector]
    public Balance.CharacterDescription currentCharacter;

    private UnityAction<Balance.CharacterDescription, CharacterSelectionSlot> electAction;
    private bool locked;
    private string freeStr ;
    private string lockedStr ;

    private UniversalTooltip tooltip;
    /// <summary>
    /// Fetches the UniversalTooltip component on first use and caches it.
    /// </summary>
    private UniversalTooltip Tooltip
    {
        get
        {
            if (tooltip == null)
                tooltip = GetComponent<UniversalTooltip>();
            return tooltip;
        }
    }

	/// <summary>
	/// Listeners are added rather than replaced, so each call adds another handler to both buttons.
	/// A slot that is not free also gets a visible padlock and tooltip text.
	/// </summary>
	public void Init(bool isFree, UnityAction action, UnityAction<Balance.CharacterDescription, CharacterSelectionSlot> electAction, UnityAction<Balance.CharacterDescription> characterClickAction)
	{
        freeStr = "Free_Slot_caption";
	    lockedStr = "Locked_Slot_caption";
	    locked = !isFree;
		characterImageFree.transform.SetActive(isFree);
		characterImageLocked.transform.SetActive(!isFree);

	    if (!isFree)
	    {
	        padlock.gameObject.SetActive(true);
	        Tooltip.textKey = LC.T("OverloadedReflector");
            
	    }
	    else
            padlock.gameObject.SetActive(false);

        selectButton.gameObject.SetActive(false);
		characterImage.transform.SetActive(false);
        characterImageLight.transform.SetActive(false);
		// The optional click sound plays before the caller's action.
		selectButton.onClick.AddListener(() => { if (clickSound != null) SoundManager.StaticPlaySound(clickSound);
												 action();});
        characterButton.onClick.AddListener(() => {
			characterClickAction(currentCharacter);
        });
	    characterName.LocalizationKey = isFree ? freeStr : lockedStr;
	    light.SetActive(isFree);
        this.electAction = electAction;
	}

    /// <summary>
    /// Only switches placeholder images; the locked flag set in Init still decides whether OnDrop
    /// accepts characters.
    /// </summary>
    public void Lock(bool lockSlot)
    {
        characterImageFree.transform.SetActive(!lockSlot);
        characterImageLocked.transform.SetActive(lockSlot);
        characterImage.transform.SetActive(false);
        characterImageLight.transform.SetActive(false);
    }

    public void SetCharacter(Balance.CharacterDescription character, bool hideSelectButton = false)
	{
        currentCharacter = character;
        characterName.LocalizationKey = character.name + "_caption";
        // Without a full-length icon, the images keep whatever sprites they had but are still
        // shown.
        if (character.fullLengthIcon != null)
        {
            characterImage.sprite = character.fullLengthIcon;
            characterImageLight.sprite = character.fullLengthIconLight;
        }
        characterImage.transform.SetActive(true);
        characterImageLight.transform.SetActive(true);
        characterImageFree.transform.SetActive(false);
        characterImageLocked.transform.SetActive(false);
        selectButton.SetActive(!hideSelectButton);
    }

    public void RemoveCharacter()
    {
        currentCharacter = null;
        characterImage.transform.SetActive(false);
        characterImageLight.transform.SetActive(false);
        characterImageFree.transform.SetActive(true);
        // Restores the free caption even if the slot was set up as locked.
        characterName.LocalizationKey = freeStr;
        selectButton.SetActive(false);
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Drops are ignored on locked or occupied slots and for the right mouse button.
        if (locked) return;
	    if (currentCharacter != null) return;
	    
		if(eventData.button != PointerEventData.InputButton.Right)
		{
			// The dragged object or one of its parents must carry an available
			// CharactersSelectionPersonageIcon. The first one found is elected into this slot and
			// then told it was elected.
			var elementUI = eventData.pointerDrag.GetComponentsInParent<CharactersSelectionPersonageIcon>();
		    if (elementUI.Length == 0 || !elementUI[0].IsAvailable) return;
			electAction(elementUI[0].currentCharacter, this);
			elementUI[0].Elect();
		}
	}

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
