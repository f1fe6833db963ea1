/*
 * Scene object that holds the loaded base entity and the characters added to it. Load clears any
 * character selection and requests a rooms recalculation. The request is only a flag, and
 * LateUpdate handles it once per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class World : SceneObj<World>
{
	private ArcticBaseEntity world;
	private bool recalculatePath;
	private List<Character> characters = new List<Character>();

	public bool wallHidden
	{
		set
		{
			LogModule<LogModuleConfigs.Global>.e("TODO");
		}
	}

	public void Load(ArcticBaseEntity world)
	{
		this.world = world;
		var characterMoveController = FindObjectOfType<CharacterMoveController>();
		characterMoveController.DeselectAnyCharacter();
		RecalucateAvailableRooms();
	}

	public void RecalucateAvailableRooms()
	{
		recalculatePath = true;
	}

	private void LateUpdate()
	{
		// Several requests in one frame lead to a single pass.
		if (!recalculatePath)
		{
			return;
		}
		recalculatePath = false;
		var startPositions = new List<Vector2>();
		foreach(var h in world.squad.Heroes)
		{
			// Hero positions become Vector2 values holding x and y.
			startPositions.Add(h.Instance.transform.position);
		}
	}

	/// <summary>
	/// The character is both listed here and parented to this world.
	/// </summary>
	public void AddCharacter(Character character)
	{
		characters.Add(character);
		character.SetParent(this);
	}
}
