/*
 * Shows one hero's outerwear slot and a 3D model camera, and equips outerwear dropped onto the
 * window. Show binds a hero and subscribes to its ammunition changes, and Hide undoes that, so
 * callers hide before showing another hero. Each ammunition change refreshes the slot and rebuilds
 * the model camera. While the hero has an active task, the slot is disabled and Equip refuses
 * items.
 */
using System.Collections;
using Balance;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

public class EquipmentWindow : MonoBehaviour, IDropHandler
{
	[SerializeField]
	private CharacterModelCamera charCameraPrefab;
    [SerializeField]
    private ItemImagePlace       outerwearPlace;

	private Ammunition currentAmmunition;
	private GameObject    characterModel;

	private CharacterModelCamera charCameraInstance;
	
	/// <summary>
	/// Mirrors whether the slot is currently disabled, so Update toggles it only when the task
	/// state changes.
	/// </summary>
	private bool hasActiveTask;

	private Hero CurrentCharacter
	{
		get { return character;}
		set
		{
			character = value;
			currentAmmunition = value == null ? null : value.Ammo;
		}
	}
    private Hero character;

	private void Update()
	{
		// Update runs only while a hero is bound, because Show sets enabled to false for a null
		// hero.
		if (character.Entity.ActiveTask != null && !hasActiveTask)
		{
			SetEnabledImagePlaces(false);
		}
		else if (character.Entity.ActiveTask == null && hasActiveTask)
		{
			SetEnabledImagePlaces(true);
		}
	}

	private void SetEnabledImagePlaces(bool enable)
	{
		outerwearPlace.SetEnabled(enable);
		hasActiveTask = !enable;
	}

    private void RebuildModel()
    {
	    // An existing camera is destroyed one frame later by the coroutine, which then calls this
	    // method again to build a fresh one.
	    if (charCameraInstance != null)
	    {
		    StartCoroutine(WaitForDestroyEqipObj());    
	    }
	    else
	    {
		    if (charCameraPrefab != null)
		    {
			    charCameraInstance = Instantiate(charCameraPrefab);
			    // The model camera is placed far above the scene.
			    charCameraInstance.transform.position = Vector3.up * 1000;
			    charCameraInstance.Ctor(CurrentCharacter);
		    }
	    }
    }

	public bool Equip(ItemImage image)
	{
		var item = image == null ? null : image.Item.item as Equipment;

		// Refused while a task is active, when the image is not equipment, or when the stack
		// amount is zero or less.
		if (hasActiveTask || item == null || image.Item.Amount <= 0)
			return false;

		// Only outerwear that differs from the current one is handled: it is swapped from another
		// hero's ammunition or attached from the inventory pool. Any other equipment returns
		// false.
		if (item is Outerwear && currentAmmunition.CurrentOuterwear != image.Item.item)
		{
		    if (image.FromAmmunition != null)
		    {
		        Ammunition.SwapOuterwear(image.FromAmmunition, currentAmmunition);
		    }
		    else
		    {
		        currentAmmunition.AttachOuterwear(image.Item, image.FromInventory.Pool, false);
		    }
		   
			return true;
		}
		
		return false;
	}

	public void OnDrop(PointerEventData eventData)
	{ 
		if(eventData.button == PointerEventData.InputButton.Right)
			return;

		Equip(GetValidPointerData(eventData));
	}

	public void Show(Hero character)
	{
		CurrentCharacter = character;
		enabled = CurrentCharacter != null;
		outerwearPlace.gameObject.SetActive(enabled);

        if (!enabled)
            return;

		// Show adds this handler again on every call, so Hide must run between calls with
		// different heroes.
		currentAmmunition.OnAmmoChanged += OnCurrentAmmoChanged;
		gameObject.SetActive(true);

		OnCurrentAmmoChanged();
		
		// The slot starts disabled if the hero is already busy with a task.
		SetEnabledImagePlaces(character.Entity.ActiveTask == null);
	}

	public void Hide()
	{
		if (CurrentCharacter == null)
			return;

		currentAmmunition.OnAmmoChanged -= OnCurrentAmmoChanged;
		CurrentCharacter = null;
		outerwearPlace.Disarm();
		gameObject.SetActive(false);
		if (charCameraInstance != null)
		{
			Destroy(charCameraInstance.gameObject);
			charCameraInstance = null;
		}
	}

	private ItemImage GetValidPointerData(PointerEventData eventData)
	{
		if(eventData == null || eventData.pointerDrag == null)
			return null;

		var image = eventData.pointerDrag.GetComponent<ItemImage>();
		if(image == null)
			return null;

		// Drop is called on any dragged ItemImage before the equipment check, so non-equipment
		// drags also end here.
		image.Drop();
		if(!(image.Item.item is Equipment))
			return null;

		return image;
	}

	private void OnCurrentAmmoChanged()
	{
		// The slot always shows the current outerwear as a single-amount instance.
		outerwearPlace.Equip(new ItemInstance(currentAmmunition.CurrentOuterwear, 1), CurrentCharacter.ItemsPool, currentAmmunition, true);
		RebuildModel();
	}

	

	
	private IEnumerator WaitForDestroyEqipObj()
	{
		yield return null;
	
		Destroy(charCameraInstance.gameObject);
		
		charCameraInstance = null;
		
		RebuildModel();
	}
	
}
