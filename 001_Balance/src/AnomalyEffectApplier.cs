/*
 * Applies an anomaly character's effects to squad heroes each frame, after Ctor has supplied the
 * character, distances, particles and enter/exit effect pairs. A hero within effectDistance gets
 * the proximity effects and Fear. A hero within attackDistance and visible to the Locator gets the
 * attack effects and a particle copy. Leaving range or falling removes them. An idle NPC is then
 * told whether anyone is under attack, and Stop removes whatever is still applied.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Action = System.Action;

public class AnomalyEffectApplier : MonoBehaviour
{
	EffectContainer effects;
	EffectContainer attackEffects;

	Character character;
	GameObject attackParticlesPrefab;
	float effectDistance;
	float attackDistance;
	List<CharacterEntity> heroesUnderEffects = new List<CharacterEntity>();
	Dictionary<CharacterEntity, GameObject> heroesUnderAttackEffects = new Dictionary<CharacterEntity, GameObject>();

	public List<CharacterEntity> HeroesUnderEffects { get { return heroesUnderEffects; } }
	/// <summary>
	/// Returns a new list on each call, so callers cannot change the dictionary through it.
	/// </summary>
	public List<CharacterEntity> HeroesUnderAttackEffects { get { return new List<CharacterEntity>(heroesUnderAttackEffects.Keys); } }

	public class Config
	{
		public Character character;
		public GameObject particles;
		public EffectIntroducerContainer effects;
		public EffectIntroducerContainer attackEffects;
		public float effectDistance;
		public float attackDistance;
	}

	public void Ctor(Config config)
	{
		character = config.character;
		attackParticlesPrefab = config.particles;
		effectDistance = config.effectDistance;
		attackDistance = config.attackDistance;
		effects = new EffectContainer { enter = new Balance.EffectApplier(config.effects.Enter), exit = new Balance.EffectApplier(config.effects.Exit), container = config.effects };
		attackEffects = new EffectContainer { enter = new Balance.EffectApplier(config.attackEffects.Enter), exit = new Balance.EffectApplier(config.attackEffects.Exit), container = config.attackEffects };
	}

	public void Stop()
	{
		heroesUnderEffects.ForEach(OnHeroFar);
		heroesUnderEffects.Clear();
		heroesUnderEffects.ForEach(hero => hero.Instance.visualAnomalyWarningEnable = false);
		heroesUnderAttackEffects.ForEach(effect => RemoveAttackEffects(effect.Key));
		heroesUnderAttackEffects.Clear();
	}

	private void Update()
	{
		if(character.IsFallen)
			return;
		if(character.Entity == null)
			return;

		bool isAttack = false;
		// True when the character's own description marks it as a hero; only then are heroes with
		// a NewModel skipped.
		bool isNpc = character.Entity.Description.IsHero;

		foreach(var hero in R.game.world.squad.Heroes)
		{
			if(hero != character.Entity)
			{
				bool isAbleToApply = true;

				//We can't apply effect to hero  who is under newModel shell
				if(isNpc && hero.Instance.NewModel != null)
					isAbleToApply = false;

				if(isAbleToApply)
				{
					UpdateEffects(hero);
					isAttack |= UpdateAttackEffects(hero);
				}
			}
		}

		// The attack flag is passed only when the character has no active task, is not suffering
		// and is an NPC.
		if(character.Entity.ActiveTask == null && !character.IsSuffering)
		{
			var npc = character as NPC;
			if(npc != null)
				npc.Attack(isAttack);
		}
	}

	void UpdateEffects(CharacterEntity hero)
	{
		bool inZone = character.IsCloseEnough(hero, effectDistance);
		bool contain = heroesUnderEffects.Contains(hero);

		if(contain)
		{
			// A tracked hero that leaves the zone or falls gets the exit effects and is dropped.
			// The return stops it from being re-entered in the same frame.
			if(!inZone || hero.Instance.IsFallen)
			{
				OnHeroFar(hero);
				heroesUnderEffects.Remove(hero);
				return;
			}
		}

		if(inZone)
		{
			// OnHeroNear runs every frame the hero stays in range, not only on entry. The guarded
			// add keeps each hero in the list once.
			OnHeroNear(hero);
			if(!contain)
				heroesUnderEffects.Add(hero);
		}
	}

	bool UpdateAttackEffects(CharacterEntity hero)
	{
		bool hasLOS = character.IsCloseEnough(hero, attackDistance) && character.Locator.IsVisible(hero);
		if(hasLOS && !hero.Instance.IsFallen)
		{
			ApplyAttackEffects(hero);
			return true;
		}
		else
		{
			RemoveAttackEffects(hero);
			// RemoveAttackEffects leaves the dictionary entry in place, so it is removed here;
			// Stop clears all entries at once instead.
			heroesUnderAttackEffects.Remove(hero);
			return false;
		}
	}

	void ApplyAttackEffects(CharacterEntity hero)
	{
		// The key check prevents a second particle copy and a repeated enter for a hero already
		// under attack.
		if(heroesUnderAttackEffects.ContainsKey(hero))
			return;

		GameObject particles = null;
		if(attackParticlesPrefab != null)
		{
			Vector3 localPosition = attackParticlesPrefab.transform.localPosition;
			particles = GameObject.Instantiate(attackParticlesPrefab);
			particles.SetParent(hero.Instance);
			// The prefab's local position is reapplied after parenting, so the particles sit at
			// that offset from the hero.
			particles.transform.localPosition = localPosition;
			particles.transform.localEulerAngles = Vector3.zero;
			particles.transform.localScale = Vector3.one;
		}

		// A hero already on the entity's own HeroesUnderAttackEffects list is taken off it instead
		// of getting the enter effects again.
		if(character.Entity.HeroesUnderAttackEffects.Contains(hero))
		{
			character.Entity.HeroesUnderAttackEffects.Remove(hero);
		}
		else
		{
			attackEffects.OnCharacterEnter(hero);
		}
		hero.Instance.visualAnomalyWarningEnable = true;

		heroesUnderAttackEffects.Add(hero, particles);
	}

	void RemoveAttackEffects(CharacterEntity hero)
	{
		if(!heroesUnderAttackEffects.ContainsKey(hero))
			return;

		GameObject particles = heroesUnderAttackEffects[hero];
		if(particles != null)
		{
			var list = particles.GetComponentsInChildren<ParticleSystem>(true);
			float maxLifeTime = 0;
			foreach(var p in list)
			{
				p.Stop();
				maxLifeTime = Mathf.Max(maxLifeTime, p.startLifetime);
			}
			// Emission stops at once, but destruction waits for the longest start lifetime so live
			// particles can fade: lifetimes of 1.5 and 3 give a 3-second delay.
			GameObject.Destroy(particles, maxLifeTime);
		}

		attackEffects.OnCharacterExit(hero);
		hero.Instance.visualAnomalyWarningEnable = false;
	}

	void OnHeroNear(CharacterEntity hero)
	{
		if(hero.Instance.IsFallen)
			return;

		if(character.Entity.HeroesUnderEffects.Contains(hero))
		{
			character.Entity.HeroesUnderEffects.Remove(hero);
		}
		else
		{
			effects.OnCharacterEnter(hero);
		}
		// Fear is only switched on for heroes who are not being carried and not already afraid.
		if(hero.Instance != null && !hero.Instance.Fear && hero.Instance.Carried == null)
			hero.Instance.Fear = true;
	}

	void OnHeroFar(CharacterEntity hero)
	{
		effects.OnCharacterExit(hero);
		if(hero.Instance != null && hero.Instance.Fear && hero.Instance.Carried == null)
			hero.Instance.Fear = false;
	}

	private void OnDestroy()
	{
		Stop();
	}
}
