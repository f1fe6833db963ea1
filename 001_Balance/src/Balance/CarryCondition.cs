/*
 * Tests a character's carry state: with neither flag set it passes only when nothing carries it
 * and it carries nothing; otherwise the carried flag is checked before the carrier flag.
 */
namespace Balance
{
	using System.Linq;

	using UnityEngine;

	public class CarryCondition : ITriggerCondition
	{
		private enum CarryType
		{
			Any,
			Hero,
			Props,
		}

		[SerializeField]
		private bool carried;

		[SerializeField]
		private bool carrier;

		[FullInspector.InspectorShowIf("carrier"), SerializeField]
		private CarryType what;

		[FullInspector.InspectorShowIf("what", CarryType.Props), SerializeField]
		private ITaskHolderSelector selector;

		/// <inheritdoc />
		public override bool CanTrigger(CharacterEntity context)
		{
			if (!this.carried && !this.carrier)
			{
				return (context.Instance.Carrier == null) && (context.Instance.Carried == null);
			}

			// When both flags are set, only being carried is tested and the carrier branch is
			// never reached.
			if (this.carried)
			{
				return context.Instance.Carrier != null;
			}

			if (this.carrier)
			{
				var carried = context.Instance.Carried;
				switch (this.what)
				{
					case CarryType.Any:
						return carried != null;
					case CarryType.Hero:
						return carried is Character;
					case CarryType.Props:
						var props = carried as IProps;
						// A carried object passes only if it is an IProps whose base entity the
						// selector keeps.
						return props != null && this.selector.GetTaskHolders(Enumerable.Repeat(props.BaseEntity, 1)).Any();
				}
			}

			return false;
		}
	}
}
