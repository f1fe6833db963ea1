/*
 * Keeps a character's outerwear, tool and accessory equipment objects in step with its item pool,
 * and raises OnAmmoChanged after each change so listeners can refresh. Attaching first takes the
 * item from a pool and stops if that fails; the item already in the slot goes back to the pool and
 * a new object is created for the new one. Outerwear falls back to the default outerwear from
 * world generation, which CurrentOuterwear reports as null. Tool and accessory share AttachTool
 * and DetachTool, which tell the slots apart by comparing the passed slot with toolObj; only the
 * tool slot also keeps its ItemInstance in toolItem.
 */
using System;

public class Ammunition
{
    public event Action OnAmmoChanged;

    readonly Character character;

    EquipmentObject outerwearObj;

    EquipmentObject toolObj;
    ItemInstance toolItem;

    EquipmentObject accessoryObj;

    /// <summary>
    /// Pool of the character's entity, used whenever no other pool is passed.
    /// </summary>
    ItemsPool Items { get { return character.Entity.Items; } }

    public EquipmentObject OuterwearObj { get { return outerwearObj; } }

    public EquipmentObject ToolObj { get { return toolObj; } }

    public ItemInstance ToolItem { get { return toolItem; } }

    public EquipmentObject AccessoryObj { get { return accessoryObj; } }

    /// <summary>
    /// Returns null both when there is no outerwear object and when the default outerwear is worn,
    /// so callers treat the default as nothing equipped.
    /// </summary>
    public Outerwear CurrentOuterwear {
        get
        {
            return outerwearObj != null && outerwearObj.CurrentEquipment != B.worldGeneration.DefaultOuterwear ?
                (Outerwear) outerwearObj.CurrentEquipment : null;
        }
    }

    public ToolWeapon CurrentToolWeapon
    {
        get { return toolObj != null ? (ToolWeapon)toolObj.CurrentEquipment : null; }
    }

    public Accessory CurrentAccessory
    {
        get { return accessoryObj != null ? (Accessory)accessoryObj.CurrentEquipment : null; }
    }

    public Ammunition(Character character)
    {
        this.character = character;
        // Picks the first child OuterwearObject whose game object is active; outerwearObj stays
        // null if none is active.
        outerwearObj = Array.Find(character.GetComponentsInChildren<OuterwearObject>(), obj => obj.gameObject.activeSelf);
    }

    /// <summary>
    ///     Make outerwears of passed characters equipments to be swapped with each other.
    /// </summary>
	public static void SwapOuterwear(Ammunition leftAmmo, Ammunition rightAmmo)
    {
        // Both are read before either outerwearObj is replaced further down, because
        // CurrentOuterwear reads through outerwearObj.
        var lastOuterwear = leftAmmo.CurrentOuterwear;
        var newOuterwear = rightAmmo.CurrentOuterwear;

        leftAmmo.outerwearObj.SetActive(false);
        rightAmmo.outerwearObj.SetActive(false);

        // A null here means the default is worn, so it maps back to the default and each side gets
        // a concrete Outerwear to create.
        var rightOuterwear = newOuterwear ?? B.worldGeneration.DefaultOuterwear;
        var leftOuterwear = lastOuterwear ?? B.worldGeneration.DefaultOuterwear;

        // The left character ends up wearing the right outerwear, so its model visibility follows
        // rightOuterwear, and the reverse for the right character.
        if (leftAmmo.character.ModelMesh != null)
            leftAmmo.character.ModelMesh.SetActive(!rightOuterwear.SwitchOffWholeModel);

        if (rightAmmo.character.ModelMesh != null)
            rightAmmo.character.ModelMesh.SetActive(!leftOuterwear.SwitchOffWholeModel);

        leftAmmo.outerwearObj = rightOuterwear.CreateEquipmentObj(leftAmmo.character);
        rightAmmo.outerwearObj = leftOuterwear.CreateEquipmentObj(rightAmmo.character);

        leftAmmo.AmmoChanged();
        rightAmmo.AmmoChanged();


		// DefrostJacket runs for each of the two entities that is a Hero.
		var hero = rightAmmo.character.Entity.Instance as Hero;
		if (hero != null)
		{
			hero.DefrostJacket();
		}

		hero = leftAmmo.character.Entity.Instance as Hero;
		if (hero != null)
		{
			hero.DefrostJacket();
		}
	}

    public void AttachOuterwear(ItemInstance outerwear, ItemsPool pool, bool init = false)
    {
        // If the pool refuses the item, nothing else changes and no event is raised.
        if (!pool.TakeItem(outerwear, character.Entity))
            return;

        // If the previous outerwear isn't default one then put it back to items pool.
        if (CurrentOuterwear != null && !init)
            pool.ReturnItems(CurrentOuterwear, character.Entity);

        // The old outerwear object is only deactivated here, while tool and accessory objects are
        // destroyed.
        outerwearObj.SetActive(false);

        // Set current outerwear or default one.
        var newOuterwear = (Outerwear) outerwear.item ?? B.worldGeneration.DefaultOuterwear;
        if (character.ModelMesh != null)
            character.ModelMesh.SetActive(!newOuterwear.SwitchOffWholeModel);
        outerwearObj = newOuterwear.CreateEquipmentObj(character);

        // With init set, the previous outerwear is not returned to the pool and no sound plays.
        if(!init)
            SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.wearJacketSound);
        AmmoChanged();


		var hero = character.Entity.Instance as Hero;
	    if (hero != null)
        {
            hero.DefrostJacket();
        }
    }

    public void DetachOuterwear(ItemsPool items = null)
    {
        if (CurrentOuterwear == null)
            return;

        items = items ?? Items;
        // On failure the outerwear stays attached and the event still fires.
        if (!items.ReturnItems(CurrentOuterwear, character.Entity))
        {
            // Notify UI about out of storage.
            AmmoChanged();
            return;
        }

        outerwearObj.SetActive(false);
        // The mesh is switched on without checking the default outerwear's SwitchOffWholeModel.
        if (character.ModelMesh != null)
            character.ModelMesh.SetActive(true);
        outerwearObj = B.worldGeneration.DefaultOuterwear.CreateEquipmentObj(character);

        AmmoChanged();
    }

    public void AttachToolWeapon(ItemInstance tool)
    {
        // The field is passed by ref so the shared helper can replace or clear it.
        AttachTool(tool, ref toolObj);
    }

    public void DetachToolWeapon()
    {
        DetachTool(ref toolObj);
    }

    public void AttachAccessory(ItemInstance accessory)
    {
        AttachTool(accessory, ref accessoryObj);
    }

    public void DetachAccessory()
    {
        DetachTool(ref accessoryObj);
    }

    /// <summary>
    /// Shared by tool and accessory slots. The tool slot returns toolItem; the accessory slot
    /// returns its current equipment.
    /// </summary>
    private void DetachTool(ref EquipmentObject obj)
    {
        if (obj == null)
            return;

        bool isTool = obj == toolObj;
        // Return to char pool
        bool returned = isTool ? Items.ReturnItems(toolItem, character.Entity)
            : Items.ReturnItems(obj.CurrentEquipment, character.Entity);
        if (!returned)
        {
            // Notify UI about out of storage
            AmmoChanged();
            return;
        }

        // The object is destroyed only after the pool has accepted the item back.
        UnityEngine.Object.Destroy(obj.gameObject);
        obj = null;
        if (isTool)
            toolItem = null;

        AmmoChanged();
    }

    private void AttachTool(ItemInstance equipment, ref EquipmentObject obj)
    {
        // The new item is taken before the old one is returned; if the take fails the slot keeps
        // its item.
        if(!Items.TakeItem(equipment, character.Entity))
            return;

        if (obj != null)
        {
            // Return to tool changer
            Items.ReturnItems(obj.CurrentEquipment, character.Entity);
            if (obj == toolObj)
                toolItem = null;
            UnityEngine.Object.Destroy(obj.gameObject);
            obj = null;
        }

        // A null equipment just clears the slot after the old item is returned.
        if (equipment != null)
        {
            var eqTool = (Balance.EquipmentTool) equipment.item;
            obj = eqTool.CreateEquipmentObj(character);
            // Because obj is the slot field itself, this is true for the tool slot, and an
            // accessory object that has just been created cannot equal toolObj.
            if (obj == toolObj)
                toolItem = equipment;
        }

        AmmoChanged();
    }

    private void AmmoChanged()
    {
        // Without subscribers the event is null, so it is checked before being invoked.
        if (OnAmmoChanged == null)
            return;
        OnAmmoChanged();
    }
}
