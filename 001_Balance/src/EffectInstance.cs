/*
 * Running state of one applied effect: its lifetime, stack count, extra modules and a countdown to
 * the next periodic action. Update advances the lifetime by raw time and the countdown by time
 * scaled by the speed modifier, yielding actions for the caller to apply.
 */
using System.Collections.Generic;

using Balance;

using FullInspector;

using UnityEngine;

[InspectorDropdownName(null)]
public class EffectInstance : IEffectRestriction
{
	[SerializeField]
	private double periodicActionElapsedTime;

	[SerializeField]
	private double updateSpeedModifier = 1;

	public EffectInstance(Effect effect)
	{
		this.effect = effect;
		this.lifeTime = effect.GetLifeTime();
		// The countdown starts at one full interval, so the first periodic action comes after a
		// whole period.
		this.periodicActionElapsedTime = this.RestartPeriodicDelta();
	}

	public Effect effect { get; private set; }
	public ILifeTime lifeTime { get; set; }

	/// <summary>
	/// How far the effect is stacked: 1 when added, raised by AddEffect for additive effects.
	/// </summary>
	public int value = 1;

	/// <summary>
	/// Parts the instance carries besides its effect; Apply adds one, as AddEffect does with the
	/// uncancelable modules of a repeated effect.
	/// </summary>
	public List<object> modules = new List<object>();

	public void Apply(object module)
	{
		modules.Add(module);
	}

	/// <summary>
	/// The changes multiply, and the inverse form undoes one: 1 times 2 gives 2, and dividing by 2
	/// restores 1.
	/// </summary>
	public void ChangeUpdateSpeedModifier(double value, bool inverse = false)
	{
		if (inverse)
		{
			this.updateSpeedModifier /= value;
		}
		else
		{
			this.updateSpeedModifier *= value;
		}
	}

	public bool IsRestrict(Effect effect, CharacterEntity context)
	{
		return this.effect.IsRestrict(effect, context);
	}

	private double RestartPeriodicDelta()
	{
		if (this.effect.randomRepeatTime)
		{
			return Random.Range(
				(float)this.effect.periodicActionRepeatTimeMin,
				(float)this.effect.periodicActionRepeatTimeMax
			);
		}

		return this.effect.periodicActionRepeatTime;
	}

	public IEnumerable<ICharacterModifyAction> Update(double dt)
	{
		this.lifeTime.Update(dt);
		dt *= this.updateSpeedModifier;
		if (this.lifeTime.isCompleted)
		{
			// Yielding the removal does not stop the periodic step in the same call.
			yield return new RemoveEffectInstance(this);
		}

		if (this.effect.periodicAction != null)
		{
			this.periodicActionElapsedTime -= dt;
			// Each pass yields one action: 0.5 s left with a 1 s interval and 2.5 s passing gives
			// -2, then two actions and a countdown of 0.
			while (this.periodicActionElapsedTime < 0)
			{
				var delta = this.RestartPeriodicDelta();
				// A zero or negative interval clamps the countdown to 0, so the loop ends after
				// one action.
				if (delta <= 0)
				{
					this.periodicActionElapsedTime = 0;
				}
				else
				{
					this.periodicActionElapsedTime += delta;
				}
				yield return this.effect.periodicAction;
			}
		}
	}
}
