/*
 * Provides restriction conditions and a per-character effect driver. The three restriction types
 * block an incoming effect by identity, by identity with a random chance, or unconditionally. On
 * each Update, EffectApplier offers every introducer a chance to add its effect and then a chance
 * to remove it. An introducer whose apply and cancel conditions both hold can therefore add and
 * then remove within one call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Balance
{
    [System.Serializable]
    public class RestrictEffectCondition : IEffectRestriction
    {
        [SerializeField]
        private Effect restrict;

        public bool IsRestrict(Effect effect, CharacterEntity context)
        {
            return restrict == effect;
        }
    }

    [System.Serializable]
    public class RestrictWithProbabiltyEffectCondition : IEffectRestriction
    {
        [SerializeField]
        private Effect restrict;

        [SerializeField]
        private double probability;

        public bool IsRestrict(Effect effect, CharacterEntity context)
        {
            // The probability is compared with a fresh draw in [0,1), so 0.3 blocks about three
            // times in ten. The draw happens on every call, even when the effect does not match.
            return probability > context.random.NextDouble() &&
                   restrict == effect;
        }
    }

    [System.Serializable]
    public class DeathRestriction : IEffectRestriction
    {
        public bool IsRestrict(Effect effect, CharacterEntity context)
        {
            // Blocks every effect for every character.
            return true;
        }
    }

    public class EffectApplier
    {
        [SerializeField]
        private IEnumerable<EffectIntroducer> introducers;

        public EffectApplier(IEnumerable<EffectIntroducer> introducers)
        {
            this.introducers = introducers;
        }

        public void Update(CharacterEntity character)
        {
            ApplyAllEffects(character);
            CancelAllEffects(character);
        }

        private void ApplyEffect(CharacterEntity character, EffectIntroducer introducer)
        {
            if (!introducer.CanApply(character))
                return;
            // Madness introducers pick a random madness effect for the character, and other
            // introducers return their fixed effect. A null result ends the attempt.
            var effect = introducer.isMadness
                ? introducer.GenEffect(character)
                : introducer.GetEffect();
            if (effect == null)
                return;

            // A stackable effect is added on every update where its apply conditions hold. A
            // non-stackable effect is added only when the character has none yet.
            if (effect.canStack || !character.HasEffect(effect))
                character.HandleAction(new AddEffect(effect));
        }

        private void CancelEffect(CharacterEntity character, EffectIntroducer introducer)
        {
            if (!introducer.CanCancel(character))
                return;
            if (introducer.isMadness)
            {
                // For madness, one random madness is removed rather than a specific effect.
                character.HandleAction(new RemoveRandomMadness());
                return;
            }
            var effect = introducer.GetEffect();
            if (character.HasEffect(effect))
            {
                // The loop runs over a copy, so removing instances during the loop does not alter
                // the sequence being iterated.
                var ef = new List<EffectInstance>(character.Effects);
                foreach (var effectInstance in ef)
                {
                    if (effectInstance.effect != effect)
                        continue;

                    character.HandleAction(new RemoveEffectInstance(effectInstance));
                    // A stackable effect loses one instance per update. A non-stackable effect has
                    // every matching instance removed.
                    if (effect.canStack)
                        break;
                }
            }
        }

        private void ApplyAllEffects(CharacterEntity character)
        {
            foreach (var introducer in introducers)
            {
                ApplyEffect(character, introducer);
            }
        }

        private void CancelAllEffects(CharacterEntity character)
        {
            foreach (var introducer in introducers)
            {
                CancelEffect(character, introducer);
            }
        }
    }
}
