/*
 * With streetRoom set, passes only for a character outside any room; otherwise passes when the
 * selector keeps the current room.
 */
namespace Balance
{
	using System.Linq;

	using UnityEngine;

	public class RoomContition : ITriggerCondition
	{
		[SerializeField]
		private bool streetRoom;

		[SerializeField, FullInspector.InspectorHideIf("streetRoom")]
		private IRoomSelector selector;

		/// <inheritdoc />
		public override bool CanTrigger(CharacterEntity character)
		{
			// A null room counts as the street.
			if (character.CurrentRoom == null)
			{
				return this.streetRoom;
			}

			if (this.streetRoom || this.selector == null)
			{
				return false;
			}

			return this.selector.GetRooms(Enumerable.Repeat(character.CurrentRoom, 1)).Any();
		}
	}
}
