/*
 * Exercises effects, madness and addictions on the heroes of a running world. Most tests build
 * effects at runtime with NewEffect instead of loading assets, and fill private fields through
 * Set, which hands its target back so calls can be chained. Shipped assets such as Chill, Paranoia
 * and Ration are used where the test relies on their authored values. Time passes through
 * RunGameSeconds, so periodic actions, lifetimes and addiction timers run as they would in play.
 * The madness test edits the shared madness config, so it restores the config in a finally block.
 */
using System;
using System.Linq;
using System.Reflection;
using Balance;
using UnityEngine;
using Xunit;
using static Game.Tests.Members;

namespace Game.Tests
{
    /// <summary>Effects, madness and addictions on the heroes of the running world.</summary>
    public class EffectMadnessTests
    {
        /// <summary>
        /// The effect is created in memory as a ScriptableObject, with an infinite lifetime, so it
        /// stays until an action removes it.
        /// </summary>
        private static T NewEffect<T>(string name, params IEffectRestriction[] restrictions) where T : Effect
        {
            var effect = ScriptableObject.CreateInstance<T>();
            effect.name = name;
            Set(effect, "lifeTime", new SimpleLifeTime { Infinite = true });
            // Set returns the effect itself, so the result can be returned as T.
            return Set(effect, "effectsRestrictions", restrictions);
        }

        private static IEffectRestriction Restrict(Effect effect)
        {
            // A restriction naming the effect it holds back, used below to build chains of
            // blocking.
            return Set(new RestrictEffectCondition(), "restrict", effect);
        }

        private static double Warmth(CharacterEntity hero)
        {
            return hero.stats[StatType.Warmth].value;
        }

        [Fact]
        public void EffectOnAHeroRunsItsPeriodicActionUntilItsLifetimeEnds()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                // The room cools both heroes alike; the effect's own change is the lead over the other hero.
                var other = R.game.world.squad.Heroes[1];
                var chill = Resources.Load<Effect>("World/Chill");
                // The starting lead of this hero's warmth over the other hero's. The room's
                // cooling cancels out of that difference.
                double warmth = Warmth(hero) - Warmth(other);

                hero.HandleAction(new AddEffect(chill));
                Assert.True(hero.HasEffect(chill));
                // After 0.6 s, the periods at 0.25 s and 0.5 s have each taken 1, so the lead
                // falls by 2.
                WorldSessionTests.RunGameSeconds(0.6);
                Assert.Equal(warmth - 2, Warmth(hero) - Warmth(other), 3);
                WorldSessionTests.RunGameSeconds(0.6);
                // A period of 0.25 s in a lifetime of 1 s: four times -1, then removed.
                Assert.False(hero.HasEffect(chill));
                Assert.Equal(warmth - 4, Warmth(hero) - Warmth(other), 3);
            });
        }

        [Fact]
        public void MadnessChosenForAHeroAppearsOnTheGamePanelUntilItsAnimationEnds()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                // A single AddMadness gives the hero a single effect, Paranoia.
                hero.HandleAction(new AddMadness());
                Assert.Equal("Paranoia", hero.Effects.Single().effect.name);

                // One frame is enough for the panel to show the big madness icon.
                EngineHost.Frame();
                var appearance = UnityEngine.Object.FindObjectOfType<MadnessIconBigUI>();
                Assert.NotNull(appearance);
                Assert.Equal("Paranoia", appearance.Text);
                // Loops for up to 100 frames until the icon's animation destroys it. Unity's ==
                // treats a destroyed object as null, which ends the loop.
                for (int frame = 0; frame < 100 && appearance != null; frame++)
                    EngineHost.Frame();
                // Assert.True with == is used, not Assert.Null: a destroyed Unity object is still
                // a non-null reference.
                Assert.True(appearance == null);
            });
        }

        [Fact]
        public void EffectsAreRefusedByOneWayRestrictionsAndAsRepeatsWhenNotSubstituted()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                var sleep = NewEffect<Effect>("Sleep");
                var calm = NewEffect<Effect>("Calm", Restrict(sleep));
                var fever = NewEffect<Effect>("Fever", Restrict(calm));
                hero.AddEffect(calm);

                // Calm restricts Sleep, so Sleep is refused while Calm is on the hero.
                Assert.False(hero.CanAddEffect(sleep));
                // Fever and calm block each other: the newcomer is let in.
                Set(calm, "effectsRestrictions", new[] { Restrict(sleep), Restrict(fever) });
                Assert.True(hero.CanAddEffect(fever));

                // With Calm's substitution turned off, a second Calm is refused. Turning on
                // canStack lets it in again.
                calm.dontSubstituteTheSame = true;
                Assert.False(hero.CanAddEffect(calm));
                calm.canStack = true;
                Assert.True(hero.CanAddEffect(calm));

                // An additive repeat raises the value up to an inclusive max, and stays under one
                // that is not.
                var frost = NewEffect<Effect>("Frost");
                frost.isAdditive = true;
                frost.valueMax = 2;
                // Three additive adds with an inclusive maximum of 2 would reach 3, but are held
                // at 2.
                for (int i = 0; i < 3; i++)
                    hero.HandleAction(new AddEffect(frost));
                Assert.Equal(2, hero.Effects.Single(e => e.effect == frost).value);
                frost.isAdditive = false;
                frost.valueMaxIncludes = false;
                // The repeat is now non-additive, and the maximum of 2 is exclusive, so the value
                // goes back to 1.
                hero.HandleAction(new AddEffect(frost));
                Assert.Equal(1, hero.Effects.Single(e => e.effect == frost).value);
            });
        }

        [Fact]
        public void ApplierAppliesThenCancelsAndAStackingEffectLosesOneInstancePerUpdate()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                var fear = NewEffect<Effect>("Fear");
                var always = new ITriggerCondition[] { new AlwaysTrigger() };
                var has = new ITriggerCondition[] { Set(new HasEffectTrigger(), "effect", fear) };
                // The introducer applies Fear under any conditions and cancels it once the hero
                // has Fear.
                var introducer = Set(Set(Set(new EffectIntroducer(), "effect", fear), "applyConditions", always), "cancelConditions", has);
                var applier = new EffectApplier(new[] { introducer });

                // Applied and, its cancel condition then met, removed in the same update.
                applier.Update(hero);
                Assert.False(hero.HasEffect(fear));

                fear.canStack = true;
                // Two stacked Fear instances. With no apply conditions, the update below only
                // cancels, taking away one instance.
                hero.AddEffect(fear);
                hero.AddEffect(fear);
                Set(introducer, "applyConditions", new ITriggerCondition[0]);
                applier.Update(hero);
                Assert.Single(hero.Effects, e => e.effect == fear);
            });
        }

        [Fact]
        public void AddictionBringsItsEffectAfterItsTimeAndUsingTheItemTakesItAway()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                var ration = Resources.Load<Item>("World/Ration");
                var craving = NewEffect<Effect>("Craving");
                // The addiction brings Craving after 0.5 s of game time. The message field is set
                // through Set.
                var info = Set(new ItemAddictionInfo { item = ration, time = 0.5f, effectToApply = craving }, "message", "Chill_description");
                hero.HandleAction(Set(new AddItemAddiction(), "addictions", new[] { info }));
                // Given again, as by an event that runs twice, the addiction stays one.
                hero.HandleAction(Set(new AddItemAddiction(), "addictions", new[] { info }));

                // 0.3 s is short of the 0.5 s; at 0.6 s it has passed, and Craving is present.
                WorldSessionTests.RunGameSeconds(0.3);
                Assert.False(hero.HasEffect(craving));
                WorldSessionTests.RunGameSeconds(0.3);
                Assert.True(hero.HasEffect(craving));

                // Using the addictive item takes the craving away.
                hero.OnUseItem(new ItemInstance(ration));
                Assert.False(hero.HasEffect(craving));
                // After the addiction is removed, a whole second passes with no craving coming
                // back.
                hero.HandleAction(Set(new RemoveItemAddiction(), "addictions", new[] { ration }));
                WorldSessionTests.RunGameSeconds(1);
                Assert.False(hero.HasEffect(craving));
            });
        }

        [Fact]
        public void LifetimeActionsChangeWhatIsLeftAndRemoveActionsEndInstances()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                var chill = Resources.Load<Effect>("World/Chill");
                hero.AddEffect(chill);
                // A time of -0.5 takes half a second from what Chill has left, 1 s - 0.5 s = 0.5
                // s.
                hero.HandleAction(Set(Set(new SetEffectLifeTimeAction(), "forEffect", chill), "time", -0.5));
                Assert.Equal(0.5, hero.Effects.Single().lifeTime.remainTime, 3);
                // Made infinite, Chill outlasts the two seconds run next.
                hero.HandleAction(Set(Set(new ChangeEffectLifeTime(), "forEffect", chill), "infinite", true));
                WorldSessionTests.RunGameSeconds(2);
                Assert.True(hero.HasEffect(chill));

                var wound = NewEffect<Effect>("Wound");
                wound.canStack = true;
                hero.AddEffect(wound);
                hero.AddEffect(wound);
                hero.AddEffect(wound);
                // A plain RemoveEffect ends one of the three Wound stacks. With allStacks it ends
                // the rest.
                hero.HandleAction(new RemoveEffect(wound));
                Assert.Equal(2, hero.Effects.Count(e => e.effect == wound));
                hero.HandleAction(Set(new RemoveEffect(wound), "allStacks", true));
                Assert.False(hero.HasEffect(wound));

                hero.HandleAction(new AddMadness());
                // RemoveRandomMadness leaves no madness on the hero; RemoveAllEffects then empties
                // her effects altogether.
                hero.HandleAction(new RemoveRandomMadness());
                Assert.DoesNotContain(hero.Effects, e => e.effect is Madness);
                hero.HandleAction(new RemoveAllEffects());
                Assert.Empty(hero.Effects);
            });
        }

        [Fact]
        public void MadnessChoiceKeepsToTheRestrictionsAndTheHerosLimit()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var boris = R.game.world.squad.Heroes[1];
                // The manager and its one madness config come from the shipped world generation.
                // The original restrictions are kept so the finally block can restore them.
                var manager = B.worldGeneration.MadnessManager;
                var paranoia = Resources.Load<Madness>("World/Paranoia");
                var config = manager.AllMadnesses.Single();
                var restrictions = config.restrictions;
                try
                {

                // Once in the whole squad.
                config.restrictions = new IMadnessRestriction[] { new RestrictByCount { numberOfTriggering = 1 } };
                // Paranoia is free at first. Once Anna has it, the count of one is used up for the
                // whole squad, so Boris gets nothing.
                Assert.Same(paranoia, manager.ChooseRandomMadness(anna));
                anna.AddEffect(paranoia);
                Assert.Null(manager.ChooseRandomMadness(boris));

                // Not beside a madness from the list anywhere in the squad.
                var phobia = NewEffect<Madness>("Phobia");
                config.restrictions = new IMadnessRestriction[] { new RestrictMadnessByOther { list = new Madness[] { phobia }, checkAllCharacters = true } };
                // No one has Phobia yet, so Paranoia can be chosen. Once Anna takes Phobia,
                // checkAllCharacters makes the restriction hold for Boris too.
                Assert.Same(paranoia, manager.ChooseRandomMadness(boris));
                anna.AddEffect(phobia);
                Assert.Null(manager.ChooseRandomMadness(boris));

                // Anna is at her limit of two.
                config.restrictions = new IMadnessRestriction[0];
                // Anna trades Paranoia for Mania and still holds Phobia, so she has two madnesses
                // with no restrictions left in the config.
                anna.HandleAction(new RemoveEffect(paranoia));
                anna.AddEffect(NewEffect<Madness>("Mania"));
                Assert.Null(manager.ChooseRandomMadness(anna));
                }
                finally
                {
                    config.restrictions = restrictions;
                }
            });
        }
    }
}
