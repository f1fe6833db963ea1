/*
 * Pins the state of a prop, used on the doors of the starting room: UnlockAndSetToState frees the
 * prop and switches a state prop to the named state (an empty name keeps the state), and
 * LockAndResetState blocks the prop for tasks and applies its current state again, synchronised
 * props included, so the pinned state holds.
 */
namespace DungeonArchitect.Utils
{
	public static class ResourceUtils
	{
		public static void UnlockAndSetToState(PropsEntity entity, string state)
		{
			entity.IsBlocked = false;
			var stateProp = entity as StatePropEntity;
			if (stateProp != null && !string.IsNullOrEmpty(state))
				stateProp.SetState(state);
		}

		public static void LockAndResetState(PropsEntity entity)
		{
			entity.IsBlocked = true;
			var stateProp = entity as StatePropEntity;
			if (stateProp != null && stateProp.CurrentState != null)
				stateProp.SetState(stateProp.CurrentState.Name);
		}
	}
}
