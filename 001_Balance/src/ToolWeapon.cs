/*
 * Equipment tool with repair icons, display flags and repair tasks. GetRepairRecipe returns the
 * items needed for repair, using a character-specific task when one is mapped to the given
 * character.
 */
using System.Collections.Generic;
using Balance;
using FullInspector;
using UnityEngine;

public class ToolWeapon : EquipmentTool
{
    [SerializeField]
    public AssetRef<Sprite> repairIcon;

    [SerializeField]
    public AssetRef<Sprite> repairIconBroken;

	public bool showInToolsWindow = false;
	public bool isChargeable = false;

    public Task RepairTask { get; private set; }
    public Dictionary<CharacterDescription, Task> RepairTaskForHandyman { get; private set; }

    public IEnumerable<ItemInstance> GetRepairRecipe(CharacterDescription character = null)
    {
        var task = RepairTask;
        // Falls back to the default repair task when no character is given, the map is absent, or
        // the character has no entry.
        if (character != null && RepairTaskForHandyman != null &&  RepairTaskForHandyman.ContainsKey(character))
        {
            task = RepairTaskForHandyman[character];    //  만약 기본 수리테스크가 아닌특수한 캐릭터가 수리하는테스크라면 기본수리테스크가 아닌 RepairTaskForHandyman[character]를 반환한다
        }
        // With no task at all, an empty list is returned, so callers can enumerate the result
        // without a null check.
        if (task == null)
        {
            return new List<ItemInstance>();
        }
        return task.RequiredItems;
    }
}
