/*
 * Runs story quests, conditions and story-event actions inside a started world session and checks
 * their effects on quests, the modal window, scene objects, sound, SDK stats and the anomaly.
 * RunGameHours advances the in-game clock by frames, and most tests use it to reach the shipped
 * story's timed quests and events. Non-public fields are set through reflection: Members.Set for
 * named fields, and SetBase for the anomaly fields declared on IStoryEventAction. Tests that build
 * their own quest or action wire it into R.game.env or a fresh Story fed from the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Balance;
using UnityEngine;
using Xunit;
using State = StoryQuestInstance.State;
using static Game.Tests.Members;

namespace Game.Tests
{
    /// <summary>Story events, conditions and actions as the world session runs them.</summary>
    public class StoryEventTests
    {
        /// <summary>
        /// The tag's name, games_won, is what the SDK stat calls below are keyed by; two tests read
        /// or set it.
        /// </summary>
        private static readonly PlayerStatTag gamesWon = new PlayerStatTag { name = "games_won" };

        /// <summary>
        /// The target hour is fixed once; frames run until the clock reaches it or 10000 frames
        /// pass, whichever comes first. Starting at 0.2 hours, RunGameHours(1.5) stops at 1.7.
        /// Reaching the target is not checked here.
        /// </summary>
        internal static void RunGameHours(double hours)
        {
            double end = R.game.env.InGameTime.TotalHours + hours;
            for (int frame = 0; frame < 10000 && R.game.env.InGameTime.TotalHours < end; frame++)
                EngineHost.Frame();
        }

        [Fact]
        public void StoryInWorldTheClockMovesTheShippedQuestOnAndCountsNoWin()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var quest = R.game.story.Quests.Single(q => q.quest.name == "Story_Watch");
                var states = new List<State>();
                // The listener records only Story_Watch's changes, so other shipped quests do not
                // show up in states.
                R.game.story.onQuestChangeState += q => { if (q == quest) states.Add(q.state); };
                // The stat is read before play so the check after completion compares against the
                // same session's starting value.
                int before = SDK.Instance.GetStat(gamesWon);
                Assert.Equal(State.Available, quest.state);

                RunGameHours(1.5);
                Assert.Equal(State.Active, quest.state);
                RunGameHours(1);
                // Exactly one Active and one Completed transition occur within 2.5 in-game hours.
                Assert.Equal(new[] { State.Active, State.Completed }, states);
                // Only a won game counts as one.
                Assert.Equal(before, SDK.Instance.GetStat(gamesWon));
            });
        }

        /// <summary>
        /// An empty marker whose identity filters the met events down to the conditions this test
        /// registered.
        /// </summary>
        private class Owner : IConditionOwner { }


        [Fact]
        public void GameEventsRaiseTheConditionsRegisteredForThemOnceMet()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var env = R.game.env;
                var met = new List<Type>();
                var owner = new Owner();
                // DeclaringType maps each condition instance back to the condition class that
                // declares it, such as RoomOpenedCondition.
                R.game.progress.OnActionConditionMet += a => { if (a.owner == owner) met.Add(a.conditionInstance.GetType().DeclaringType); };
                // The room condition asks for one more room than are open now, so opening any
                // single room meets it.
                int available = R.game.world.AvailableRooms.Count();
                var watch = R.game.story.Quests.Single(q => q.quest.name == "Story_Watch").quest;
                R.game.progress.AddActions(owner, new List<ConditionInstance>
                {
                    Set(new RoomOpenedCondition(), "count", available + 1).Create(env),
                    Set(new AnomalyValueCondition(), "activationValue", 50f).Create(env),
                    Set(new QuestCompletedCondition(), "quest", watch).Create(env),
                });

                // Opening a room raises only the room condition; the anomaly and quest conditions
                // are still unmet.
                R.game.world.AllRooms.First(r => !r.IsAvailable).IsAvailable = true;
                Assert.Equal(new[] { typeof(RoomOpenedCondition) }, met);
                // 60 exceeds the 50 activation value, so the anomaly condition is the next one
                // recorded.
                R.game.world.CurrentZone.Anomaly.Value = 60;
                Assert.Equal(typeof(AnomalyValueCondition), met.Last());
                // 2.5 hours is enough for Story_Watch to complete, as in the test above, which
                // meets the third condition.
                RunGameHours(2.5);
                // Each condition is recorded exactly once, in the order it was met.
                Assert.Equal(new[] { typeof(RoomOpenedCondition), typeof(AnomalyValueCondition), typeof(QuestCompletedCondition) }, met);
            });
        }

        /// <summary>
        /// Counts Apply calls, so a test can see how often a choice or quest ran its actions.
        /// </summary>
        private class CountingAction : IStoryEventAction
        {
            public int applied;

            public override void Apply(IGameSessionEnvironment env)
            {
                applied++;
            }
        }

        [Fact]
        public void ActivationChoicesOpenTheChoiceWindowWhichHoldsTheClockUntilAPlateIsPicked()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var action = new CountingAction();
                var quest = ScriptableObject.CreateInstance<StoryQuest>();
                // The trigger is a default GameTimeIntervalCondition and the condition is night,
                // so Start alone makes the quest Active while it stays uncompleted.
                quest.triggerCondtion = new IConditionGetter[] { new GameTimeIntervalCondition() };
                quest.condtion = new IConditionGetter[] { new NightCondition() };
                quest.activationChoises = new[] { Set(new StoryEventChoise(), "actions", new IStoryEventAction[] { action }) };
                // The quest is hidden through its auto-property's backing field.
                Set(quest, "<Hidden>k__BackingField", true);
                var list = ScriptableObject.CreateInstance<StoryList>();
                list.quests = new[] { quest };
                list.events = new StoryEvent[0];
                var story = new Story(list, R.game.env);
                story.Start();
                Assert.Equal(StoryQuestInstance.State.Active, story.Quests.Single().state);

                // Activation choices open a QuestChoiseWindow as the current modal control, and
                // the scheduler stays stopped while it shows.
                var window = Assert.IsType<QuestChoiseWindow>(ControlModal.CurrentModalControl);
                Assert.True(R.game.scheduler.IsStopped());
                var plates = window.GetComponentsInChildren<QuestChoisePlate>();
                Assert.Single(plates);
                // Clicking the only plate applies its action once, restarts the scheduler and
                // closes the modal.
                ListenerTests.Click(plates[0].gameObject);
                Assert.Equal(1, action.applied);
                Assert.False(R.game.scheduler.IsStopped());
                Assert.Null(ControlModal.CurrentModalControl);
            });
        }

        /// <summary>
        /// Wraps the prefab loaded from Resources into the action's obj field, so Apply
        /// instantiates it.
        /// </summary>
        private static StoryEventInstantiateObjectAction Instantiate(string prefab)
        {
            return Set(new StoryEventInstantiateObjectAction(), "obj", new AssetRef<ObjectWithPrefabRef> { assetRef = Resources.Load<ObjectWithPrefabRef>(prefab) });
        }

        [Fact]
        public void EventPlayerAttachesToAMatchingRoomUpToItsCountAndWithoutOneIsGone()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var action = Instantiate("Prefabs/BunkroomEvent");
                // Applied twice, yet only one player remains after a frame, attached to a
                // bunkroom.
                action.Apply(R.game.env);
                action.Apply(R.game.env);
                EngineHost.Frame();
                var player = Assert.Single(UnityEngine.Object.FindObjectsOfType<AttachToRoomStoryEventPlayer>());
                Assert.Equal("Bunkroom", player.AttachedRoom.Tag.name);
                // The room's border centre, in grid cells, is scaled by the cell size; the grid y
                // becomes world z and the height is 0.
                var centre = player.AttachedRoom.Shape.border.CenterFloat * B.ABC.GridCellSize;
                Assert.Equal(new Vector3(centre.x, 0, centre.y), player.transform.position);

                // The cellar event finds no matching room, so its player is gone and the bunkroom
                // one is still the only one.
                Instantiate("Prefabs/CellarEvent").Apply(R.game.env);
                EngineHost.Frame();
                Assert.Single(UnityEngine.Object.FindObjectsOfType<AttachToRoomStoryEventPlayer>());
            });
        }

        [Fact]
        public void LockerEventOfTheStoryShakesALockerOnceAndSitsAboveIt()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // Each locker's position is stored before any shaking, keyed by its transform, for
                // comparison later.
                var lockers = R.game.world.AllRooms.SelectMany(r => r.Props).Where(p => p.Props.name == "Loot_Locker")
                    .ToDictionary(p => p.Instance.transform, p => p.Instance.transform.position);
                // 0.6 in-game hours is enough for the shipped Event_LockerShake quest to complete.
                RunGameHours(0.6);
                Assert.Equal(State.Completed, R.game.story.Quests.Single(q => q.quest.name == "Event_LockerShake").state);
                var player = Assert.Single(UnityEngine.Object.FindObjectsOfType<ShakeObject>());
                var locker = player.AttachedToProp.Instance.transform;
                // The shake player sits exactly 2 units above the locker's resting position while
                // the locker itself is displaced.
                Assert.Equal(lockers[locker] + new Vector3(0, 2, 0), player.transform.position);
                Assert.NotEqual(lockers[locker], locker.position);
                RunGameHours(0.6);
                // After a further 0.6 hours the locker is back at its stored position.
                Assert.Equal(lockers[locker], locker.position);
            });
        }

        [Fact]
        public void CreakEventOfTheStoryPlaysItsClipAfterItsDelay()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // The SoundManager's non-public channel field is read through reflection to see
                // whether the clip plays.
                var channel = (AudioSource)typeof(SoundManager).GetField("channel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SoundManager.Instance);
                // Traced by clock: the player exists but is silent at 0.6 hours, plays by 1.1, and
                // has stopped by 2.6.
                RunGameHours(0.6);
                Assert.Single(UnityEngine.Object.FindObjectsOfType<AudoStoryEventPlayer>());
                Assert.False(channel.isPlaying);
                RunGameHours(0.5);
                Assert.True(channel.isPlaying);
                RunGameHours(1.5);
                Assert.False(channel.isPlaying);
            });
        }

        [Fact]
        public void WallEventFindsNoWallAndIsGone()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                // With no wall to attach to, the wall event's player is gone after one frame.
                Instantiate("Prefabs/WallEvent").Apply(R.game.env);
                EngineHost.Frame();
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<AttachToWallStoryEventPlayer>());
            });
        }

        [Fact]
        public void ChangePlayerStatChangesTheSdkStatOnlyInTheModeItIsFor()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var hero = R.game.world.squad.Heroes[0];
                SDK.Instance.SetStat(gamesWon, 7);
                Func<string, bool, ChangePlayerStat> change = (operation, easy) =>
                {
                    // Each built action changes the stat by 2; the operation enum is parsed from
                    // its name through reflection.
                    var c = Set(Set(new ChangePlayerStat(), "stat", gamesWon), "value", 2);
                    Set(c, "changeIfEasyMode", easy);
                    var field = typeof(ChangePlayerStat).GetField("operation", BindingFlags.Instance | BindingFlags.NonPublic);
                    field.SetValue(c, Enum.Parse(field.FieldType, operation));
                    return c;
                };

                // ToList drains the enumerable returned by Handle so the change runs; in this
                // session the easy-mode Plus leaves 7 unchanged.
                change("Plus", true).Handle(hero).ToList();
                Assert.Equal(7, SDK.Instance.GetStat(gamesWon));
                // Divide for the other mode gives 7 / 2 = 3, with the half dropped.
                change("Divide", false).Handle(hero).ToList();
                Assert.Equal(3, SDK.Instance.GetStat(gamesWon));
            });
        }

        [Fact]
        public void StoryEventActionsChangeTheWorldAndTheirBaseChangesTheAnomalyOnlyWhenTheyAct()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var env = R.game.env;
                // Selects rooms by a RoomTag named Bunkroom; hiding their roofs makes every
                // bunkroom available.
                var bunkrooms = Set(new RoomTagSelector(), "tags", new[] { new RoomTag { name = "Bunkroom" } });
                Set(Set(new ShowHideRoof(), "rooms", bunkrooms), "hide", true).Apply(env);
                Assert.All(R.game.world.AllRooms.Where(r => r.Tag.name == "Bunkroom"), r => Assert.True(r.IsAvailable));

                var search = Resources.Load<Task>("World/Search");
                // replaceCurrentTask leaves the zone's blocker with Search as its only task, as
                // the next assert checks.
                var addTask = Set(Set(Set(new StoryEventAddTaskAction(), "selector", new TaskHolderSelector.CurrentZoneBlockers()), "task", search), "replaceCurrentTask", true);
                // Through SetBase: with changeAnomaly and absolute set, acting sets the anomaly to
                // exactly 5.
                SetBase(addTask, "changeAnomaly", true);
                SetBase(addTask, "absolute", true);
                SetBase(addTask, "newAnomaly", 5f);
                addTask.Apply(env);
                Assert.Equal(new[] { search }, R.game.world.CurrentZone.Blockers.Single().Tasks.Select(t => t.task));
                Assert.Equal(5f, R.game.world.CurrentZone.Anomaly.Value);

                // Nothing selected: no task, no anomaly change.
                var none = Set(Set(new StoryEventAddTaskAction(), "selector", new TaskHolderSelector.CurrentZoneEntrances()), "task", search);
                SetBase(none, "changeAnomaly", true);
                SetBase(none, "newAnomaly", 2f);
                // The entrance selector picks nothing, so neither the task nor the anomaly change
                // of 2 is applied and the value stays at 5.
                none.Apply(env);
                Assert.Equal(5f, R.game.world.CurrentZone.Anomaly.Value);
            });
        }

        /// <summary>
        /// Looks the non-public instance field up on IStoryEventAction itself, where the anomaly
        /// fields are declared.
        /// </summary>
        private static void SetBase(IStoryEventAction action, string member, object value)
        {
            typeof(IStoryEventAction).GetField(member, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(action, value);
        }
    }
}
