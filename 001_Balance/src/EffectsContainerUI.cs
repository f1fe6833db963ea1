/*
 * Shows a character's effects as icons and, in madness mode, announces madness effects that heroes
 * gain. FillEffects compares the effects to show with activeIcons, destroying icons no longer
 * needed, creating missing ones and reporting whether any were added. In madness mode, Start
 * records each hero's madnesses once every character has an instance, and Update then compares
 * each hero's current madnesses with that record every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EffectsContainerUI : MonoBehaviour
{
	/// <summary>
	/// Sets a one-shot flag that makes the next FillEffects call return false even if it created
	/// icons.
	/// </summary>
	public void CharacterChanged()
	{
		this.characterChanged = true;
	}

	private void Awake()
	{
		base.transform.DestroyAllChildren(false);
		this.image = base.GetComponent<Image>();
	}

	private IEnumerator Start()
	{
		if (!this.madnessContainer)
		{
			yield break;
		}
		// Effects are read only after every character has an instance; until then allMadnesses
		// stays null and Update does nothing.
		yield return new WaitUntil(() => R.game.world.squad.Characters.All((CharacterEntity c) => c.Instance != null));
		this.allMadnesses = new Dictionary<CharacterEntity, List<Madness>>();
		foreach (CharacterEntity character in R.game.world.squad.Heroes)
		{
			this.allMadnesses[character] = (from instance in character.Effects.Concat(character.DisabledEffects(false))
			select instance.effect).OfType<Madness>().ToList<Madness>();
		}
		yield break;
	}

	private void Update()
	{
		if (!this.madnessContainer || this.allMadnesses == null)
		{
			return;
		}
		foreach (CharacterEntity character in R.game.world.squad.Heroes)
		{
			List<Madness> knownMadnesses;
			if (!this.allMadnesses.TryGetValue(character, out knownMadnesses))
			{
				knownMadnesses = new List<Madness>();
				this.allMadnesses.Add(character, knownMadnesses);
			}
			IEnumerable<Madness> currentMadnesses = (from effect in character.Effects.Concat(character.DisabledEffects(false))
			select effect.effect).OfType<Madness>();
			// Current madnesses are appended after the old entries and the old prefix is then
			// removed, so the list ends up equal to the current set. For example, known [A] and
			// current [A, B] gives [A, A, B], announces B, then drops one entry, leaving [A, B].
			int previousCount = knownMadnesses.Count;
			foreach (Madness madness in currentMadnesses)
			{
				if (!knownMadnesses.Contains(madness))
				{
					GamePanel.SceneInstance.MadnessAppear(madness, character);
				}
				knownMadnesses.Add(madness);
			}
			knownMadnesses.RemoveRange(0, previousCount);
		}
	}

	public bool FillEffects(CharacterEntity character)
	{
		// Madness-mode containers show only Madness effects and others show only non-Madness ones;
		// hidden effects are excluded and disabled ones included.
		IEnumerable<Balance.Effect> shownEffects = from effect in character.Effects.Concat(character.DisabledEffects(false))
		where !effect.effect.hidden && this.madnessContainer == effect.effect is Madness
		select effect.effect;
		if (this.madnessContainer)
		{
			using (Dictionary<Balance.Effect, EffectIconBigUI>.Enumerator enumerator = this.activeIcons.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<Balance.Effect, EffectIconBigUI> iconMad = enumerator.Current;
					if (!(iconMad.Value == null))
					{
						ParticleSystem particles = iconMad.Value.gameObject.GetComponentInChildren<ParticleSystem>();
						if (particles != null)
						{
							// Icons of disabled madnesses stop their particles and turn gray,
							// while active ones resume and regain colour.
							if (character.DisabledEffects(true).Any((EffectInstance ef) => ef.effect == iconMad.Key))
							{
								particles.Stop();
								GrayImageUI grayImage = iconMad.Value.gameObject.GetComponentInChildren<GrayImageUI>();
								if (grayImage != null)
								{
									grayImage.IsGray = true;
								}
							}
							else
							{
								particles.Play();
								GrayImageUI grayImage = iconMad.Value.gameObject.GetComponentInChildren<GrayImageUI>();
								if (grayImage != null)
								{
									grayImage.IsGray = false;
								}
							}
						}
					}
				}
			}
		}
		// This lazy query is re-evaluated on every Contains call below, so icons added in that
		// loop count as present. Entries whose icons were destroyed stay in the dictionary and are
		// filtered out once Unity treats them as null.
		IEnumerable<Balance.Effect> iconEffects = (from icon in this.activeIcons
		where icon.Value != null
		select icon).Select((KeyValuePair<Balance.Effect, EffectIconBigUI> icon) => icon.Key);
		foreach (Balance.Effect key in iconEffects)
		{
			if (!shownEffects.Contains(key))
			{
				UnityEngine.Object.Destroy(this.activeIcons[key].gameObject);
			}
		}
		bool result = false;
		foreach (Balance.Effect effect in shownEffects)
		{
			if (!iconEffects.Contains(effect))
			{
				result = true;
				EffectIconBigUI effectIconBigUI = UnityEngine.Object.Instantiate<EffectIconBigUI>(this.effectIconPrefab);
				effectIconBigUI.transform.localScale = new Vector3(this.effectIconScale, this.effectIconScale, this.effectIconScale);
				effectIconBigUI.transform.position = Vector3.zero;
				effectIconBigUI.SetParent(base.transform);
				// The second argument is true when the character differs from the one passed on
				// the previous call.
				effectIconBigUI.Ctor(effect, this.characterOnLastFrame != character);
				this.activeIcons[effect] = effectIconBigUI;
			}
		}
		this.characterOnLastFrame = character;
		if (this.image != null)
		{
			this.image.enabled = this.activeIcons.Any((KeyValuePair<Balance.Effect, EffectIconBigUI> i) => i.Value != null);
		}
		if (this.characterChanged)
		{
			this.characterChanged = false;
			return false;
		}
		return result;
	}

	private Dictionary<Balance.Effect, EffectIconBigUI> activeIcons = new Dictionary<Balance.Effect, EffectIconBigUI>();

	[SerializeField]
	private bool madnessContainer;

	[SerializeField]
	private EffectIconBigUI effectIconPrefab;

	[SerializeField]
	private float effectIconScale = 1.1f;

	private CharacterEntity characterOnLastFrame;

	private Dictionary<CharacterEntity, List<Madness>> allMadnesses;

	private Image image;

	private bool characterChanged;
}
