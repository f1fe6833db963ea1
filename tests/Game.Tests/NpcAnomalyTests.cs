/*
 * Runs the NPC and anomaly rules in a live world and checks what they do: a ghost that chases and
 * frightens the hero next to it, a light-sensitive ghost that suffers once its room is lit, the
 * anomaly value that grows over time and fires a progress condition, and the occult murder that
 * plays through to the next zone. Each test starts a fresh world with
 * WorldSessionTests.StartWorld. It then changes the world through story events, actions or direct
 * field writes, and advances time with EngineHost frames or RunGameSeconds before asserting. Both
 * ghost tests spawn their ghost with GhostBeside.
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
    /// <summary>NPCs and anomalies in the running world.</summary>
    public class NpcAnomalyTests
    {
        /// <summary>
        /// Spawns the ghost through the game's own story event, placed from the hero's local
        /// position plus 0.5 on x, then runs one frame so the new character is in the squad. Single
        /// requires exactly one NPC in the squad after that frame; a second NPC would make it
        /// throw.
        /// </summary>
        private static CharacterEntity GhostBeside(CharacterEntity hero)
        {
            var ghost = Set(new StoryEventGhostAppears(), "description", Resources.Load<CharacterDescription>("World/Ghost"));
            Set(ghost, "selector", Set(new SimplePositionSelector(), "positionOffset", hero.Instance.transform.localPosition + new Vector3(0.5f, 0, 0)));
            ghost.Apply(R.game.env);
            EngineHost.Frame();
            return R.game.world.squad.Characters.Single(c => c.Instance is NPC);
        }

        [Fact]
        public void GhostAppearsPursuesItsHeroAndFrightensHimWithItsEffectsWhileNear()
        {
            // Every test body runs inside MainThread.Run, because it touches engine objects and
            // frames.
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anna = R.game.world.squad.Heroes[0];
                var boris = R.game.world.squad.Heroes[1];
                var chill = Resources.Load<Effect>("World/Chill");
                // The layout may start the heroes side by side: Anna stands off, out of the ghost's reach.
                anna.Instance.TeleportTo(boris.InstancePos - new Vector3(6, 0, 0));
                // The ghost appears beside Boris, so he is the hero it should pick, while Anna has
                // been moved 6 units off.
                var ghost = GhostBeside(boris);
                // One game second gives the ghost time to choose its target and reach him.
                WorldSessionTests.RunGameSeconds(1);

                Assert.Same(boris, ghost.HeroToPursuit);
                Assert.True(boris.Instance.Fear);
                // Near enough to attack.
                Assert.True(((NPC)ghost.Instance).IsRealFear);
                Assert.True(boris.HasEffect(chill));
                Assert.False(anna.Instance.Fear);

                // Moving Boris 20 units along x puts him far from the ghost, and after one more
                // second his fear must be gone.
                boris.Instance.TeleportTo(boris.InstancePos + new Vector3(20, 0, 0));
                WorldSessionTests.RunGameSeconds(1);
                Assert.False(boris.Instance.Fear);
            });
        }

        [Fact]
        public void LightSensitiveGhostTurnsFromPursuitToSufferingInALitRoom()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var boris = R.game.world.squad.Heroes[1];
                // The ghost is spawned beside Boris, and the room check below confirms it is in
                // his room.
                var ghost = GhostBeside(boris);
                var npc = (NPC)ghost.Instance;
                // A tenth of a second lets the ghost settle before its room is compared and the
                // light is changed.
                WorldSessionTests.RunGameSeconds(0.1);
                Assert.Same(boris.CurrentRoom, ghost.CurrentRoom);
                Assert.False(npc.IsSuffering);
                // Turning on the light is the only change between the two IsSuffering checks.
                ghost.CurrentRoom.IsLightOn = true;
                WorldSessionTests.RunGameSeconds(0.1);
                Assert.True(npc.IsSuffering);
            });
        }

        [Fact]
        public void AnomalyGrowsWithTheClockUpToItsMaxAndTellsProgress()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var anomaly = R.game.world.CurrentZone.Anomaly;
                // The condition fires when the anomaly value rises to 50; it is created against
                // the live env and then registered with the progress system.
                var condition = Set(Set(new AnomalyValueCondition(), "activationValue", 50f), "raise", true).Create(R.game.env);
                ProgressActions.ActionInfo met = null;
                // Other conditions' events keep the earlier value, so met holds only this
                // condition's event, or null if it never fired.
                R.game.progress.OnActionConditionMet += a => met = a.conditionInstance == condition ? a : met;
                R.game.progress.AddActions(null, new System.Collections.Generic.List<ConditionInstance> { condition });

                float value = anomaly.Value;
                WorldSessionTests.RunGameSeconds(1);
                Assert.True(anomaly.Value > value);
                // One second of natural growth raises the value but must not reach 50.
                Assert.Null(met);

                // A single +60 step takes the value past 50. The assertion comes with no frame in
                // between, so the condition must fire inside HandleAction itself.
                R.game.world.squad.Heroes[0].HandleAction(Set(new ChangeAnomality(), "valueDelta", 60f));
                Assert.Same(condition, met.conditionInstance);
                // At a growth speed of 1000, the value must stop at Settings.maxValue instead of
                // going past it.
                anomaly.GrowSpeed = 1000;
                WorldSessionTests.RunGameSeconds(0.1);
                Assert.Equal(anomaly.Settings.maxValue, anomaly.Value);
            });
        }

        [Fact]
        public void OccultMurderBuildsTheAltarAndPlaysTheMurderToItsEnd()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                try
                {
                    var anna = R.game.world.squad.Heroes[0];
                    var boris = R.game.world.squad.Heroes[1];
                    // Anna's active Search task targets Boris, and Boris is the hero found dead at
                    // the end. The task is cleared right after the action is handled.
                    anna.ActiveTask = new TaskInstance(Resources.Load<Balance.Task>("World/Search"), boris);
                    var murder = Set(Set(new OccultMurderAction(), "altar", new TaskHolderSelector.AllTaskHolders()), "blocker", Set(new TaskHolderSelector.CurrentPropSelector(), "props", new System.Collections.Generic.List<CommonProps> { Resources.Load<CommonProps>("World/ZoneGate") }));
                    anna.HandleAction(murder);
                    anna.ActiveTask = null;
                    // Handling the action starts the next-zone transition straight away.
                    Assert.True(SceneObj<GamePanel>.SceneInstance.NextZoneTransition);

                    Altar altar = null;
                    // Waits up to 300 frames for an Altar to exist and stops on the first frame
                    // one is found.
                    for (int frame = 0; frame < 300 && altar == null; frame++)
                    {
                        EngineHost.Frame();
                        altar = UnityEngine.Object.FindObjectOfType<Altar>();
                    }
                    Assert.NotNull(altar);
                    Assert.False(altar.MurderCompleted);
                    // Gives the murder up to 100 frames to complete.
                    for (int frame = 0; frame < 100 && !altar.MurderCompleted; frame++)
                        EngineHost.Frame();
                    Assert.True(altar.MurderCompleted);

                    // The victim disappears dead, and the squad goes on to the next zone.
                    var zone = R.game.world.CurrentZone;
                    // Waits up to 1000 frames for the zone transition to finish.
                    for (int frame = 0; frame < 1000 && SceneObj<GamePanel>.SceneInstance.NextZoneTransition; frame++)
                        EngineHost.Frame();
                    Assert.False(SceneObj<GamePanel>.SceneInstance.NextZoneTransition);
                    Assert.True(boris.Instance.IsDead);
                    Assert.False(boris.Instance.gameObject.activeSelf);
                    Assert.NotSame(zone, R.game.world.CurrentZone);
                    Assert.Null(UnityEngine.Object.FindObjectOfType<Altar>());
                    // The victim's portrait shows the dead icon.
                    var portrait = UnityEngine.Object.FindObjectsOfType<CharacterIconBaseUI>().First(i => i.CurrentCharacter == boris.Instance);
                    // The portrait button is a private field, so it is read by reflection to
                    // compare its sprite with the dead-character icon.
                    var button = (UnityEngine.UI.Button)typeof(CharacterIconBaseUI).GetField("characterButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(portrait);
                    Assert.Same(B.gameSettings.visual.CharacterSetting.DeadCharacterIcon.asset, button.image.sprite);
                }
                finally
                {
                    // The ritual holds the heroes' effects off until the next zone, and the next
                    // zone saves the world: neither may outlast the test.
                    B.gameSettings.cheats.softGodMode = false;
                    // ClearWorld runs even when an assertion fails, so the saved world of the next
                    // zone is not left for later tests.
                    GameSessionControllersAggregator.ClearWorld();
                }
            });
        }
    }
}
