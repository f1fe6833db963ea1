/*
 * Base for zones that track which characters are inside: subclasses report arrivals and departures
 * through CharacterEnter and CharacterExit, which update the list and then call the matching
 * abstract hook. Until initialized is set, both calls are ignored.
 */
namespace Balance
{
	using System.Collections.Generic;

	using FullInspector;

	public abstract class EffectZone : BaseBehavior
	{
		#region Methods

		#region Monobehaviour

		protected void Update()
		{
			if (!this.initialized)
			{
				return;
			}

			for (int i = 0; i < this.charactersInside.Count; i++)
			{
				LogModule<LogModuleConfigs.Global>.e("TODO rewrite zone logic");
			}
		}

		#endregion

		#region EffectZone implementation

		protected abstract void OnCharacterEnter(CharacterEntity character);

		protected abstract void OnCharacterUpdate(CharacterEntity character, double time);

		protected abstract void OnCharacterExit(CharacterEntity character);

		#endregion
		#region Behaviour
		protected void CharacterEnter(CharacterEntity character)
		{
			if (!this.initialized)
			{
				return;
			}

		    this.charactersInside.Add(character);
			this.OnCharacterEnter(character);
		}

		protected void CharacterExit(CharacterEntity character)
		{
			if (!this.initialized)
			{
				return;
			}

		    this.charactersInside.Remove(character);
            this.OnCharacterExit(character);
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Subclasses must set this, or every entry and exit is dropped without updating the list.
		/// </summary>
		protected bool initialized;

		/// <summary>
		/// A list, so a character entering twice is held twice, and one exit removes a single copy.
		/// </summary>
		protected List<CharacterEntity> charactersInside = new List<CharacterEntity>();

		#endregion
	}
}
