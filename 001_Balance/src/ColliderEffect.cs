/*
 * Feeds 2D trigger enters and exits into EffectZone's character tracking, ignoring colliders whose
 * object has no Character component.
 */
using Balance;
using UnityEngine;

public abstract class ColliderEffect : EffectZone
{
	#region Methods

	#region MonoBehaviour

	private void OnTriggerEnter2D(Collider2D other)
	{
		var character = other.GetComponent<Character>();
		if (character == null)
		{
			return;
		}

		this.CharacterEnter(character.Entity); 
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		var character = other.GetComponent<Character>();
		if (character == null)
		{
			return;
		}

		this.CharacterExit(character.Entity); 
	}

	#endregion

	#endregion
}
