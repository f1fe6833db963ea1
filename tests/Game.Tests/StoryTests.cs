/*
 * Drives the Story quest machine without a world: a bare GameSessionEnvironment with a settable
 * clock and its own ProgressActions, into which the tests feed day changes, time updates and item
 * changes by hand. Quests are built as ScriptableObjects from trigger conditions, completion
 * conditions and actions. StartStory wraps them in a StoryList, sets env.story and then starts the
 * story. The tests follow quests from Available to Active to Completed through chains, infinite
 * repeats and choices, and through a FullSerializer round trip rebound to a fresh environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Balance;
using FullSerializer;
using UnityEngine;
using Xunit;
using State = StoryQuestInstance.State;
using static Game.Tests.Members;

namespace Game.Tests
{
    public class StoryTests
    {
        /// <summary>
        /// Counts Apply calls so tests can see when and how often a quest ran its actions.
        /// </summary>
        private class CountingAction : IStoryEventAction
        {
            public int applied;

            public override void Apply(IGameSessionEnvironment env)
            {
                applied++;
            }
        }

        private class GameTime : IGameTime
        {
            public TimeSpan InGameTime { get; set; }
            /// <summary>
            /// The seconds are derived from InGameTime, so setting the one property moves both
            /// clocks.
            /// </summary>
            public double TimeSinceStartInSec { get { return InGameTime.TotalSeconds; } }
        }


        private static GameSessionEnvironment NewEnv()
        {
            // ProgressActions is built after the environment because it takes the environment it
            // reports to.
            var env = new GameSessionEnvironment { gameTime = new GameTime() };
            env.ProgressActions = new ProgressActions(env);
            return env;
        }

        // Hidden, so that becoming Active writes no line to the game panel's log.
        private static StoryQuest Quest(string name, IConditionGetter[] trigger, IConditionGetter[] condition, params IStoryEventAction[] actions)
        {
            var quest = ScriptableObject.CreateInstance<StoryQuest>();
            quest.name = name;
            quest.triggerCondtion = trigger;
            quest.condtion = condition;
            quest.actions = actions;
            return Set(quest, "Hidden", true);
        }

        private static Story StartStory(GameSessionEnvironment env, params StoryQuest[] quests)
        {
            var list = ScriptableObject.CreateInstance<StoryList>();
            list.quests = quests;
            list.events = new StoryEvent[0];
            var story = new Story(list, env);
            // env.story is assigned before Start, as the loaded test below sets newEnv.story
            // before SetEnv.
            env.story = story;
            story.Start();
            return story;
        }

        private static IConditionGetter[] Night()
        {
            // A fresh array on each call, so a quest's trigger and its condition never share a
            // condition instance.
            return new IConditionGetter[] { new NightCondition() };
        }

        [Fact]
        public void MetTriggerMakesQuestActiveAndMetConditionsCompleteItRunningItsActions()
        {
            MainThread.Run(() =>
            {
                var env = NewEnv();
                var action = new CountingAction();
                var quest = Quest("quest", Night(), Night(), action);
                var story = StartStory(env, quest);
                var changes = new List<State>();
                story.onQuestChangeState += q => changes.Add(q.state);
                Assert.Equal(State.Available, story.Quests.Single().state);

                // The first night meets the trigger only: the quest turns Active, and the same
                // event does not also complete it.
                env.ProgressActions.OnDayChanged();
                Assert.Equal(new[] { State.Active }, changes);
                Assert.Equal(0, action.applied);
                Assert.False(story.IsQuestCompleted(quest));

                // The second night meets the completion condition, which runs the action once and
                // marks the quest completed.
                env.ProgressActions.OnDayChanged();
                Assert.Equal(new[] { State.Active, State.Completed }, changes);
                Assert.Equal(1, action.applied);
                Assert.True(story.IsQuestCompleted(quest));
            });
        }

        [Fact]
        public void SavedStoryKeepsQuestStatesAndGoesOnInTheLoadedSession()
        {
            MainThread.Run(() =>
            {
                var env = NewEnv();
                var first = Quest("first", Night(), Night(), new CountingAction());
                // Met once an hour of game time has passed.
                var afterAnHour = Set(new GameTimeIntervalCondition(), "after", TimeSpan.FromHours(1));
                var story = StartStory(env, first, Quest("second", new IConditionGetter[] { Set(new QuestCompletedCondition(), "quest", first) }, Night()),
                    Quest("timed", new IConditionGetter[0], new IConditionGetter[] { afterAnHour }));
                env.ProgressActions.OnDayChanged();
                // The first quest is Active after the night, the second still waits for it, and
                // the trigger-less timed quest has been Active since Start.
                Assert.Equal(new[] { State.Active, State.Available, State.Active }, story.Quests.Select(q => q.state));

                string json;
                Assert.True(fsJsonSerializer.TrySerialize(story, out json).Succeeded);
                Story loaded;
                Assert.True(fsJsonSerializer.TryDeserialize(json, out loaded).Succeeded);
                var newEnv = NewEnv();
                newEnv.story = loaded;
                // SetEnv rebinds the loaded story's conditions to the new session's clock and
                // ProgressActions.
                loaded.SetEnv(newEnv);
                Assert.Equal(new[] { State.Active, State.Available, State.Active }, loaded.Quests.Select(q => q.state));

                // The restored conditions hear the new session: the first quest completes, the
                // second, waiting for it, asks the loaded story, and the timed one keeps its hour.
                ((GameTime)newEnv.gameTime).InGameTime = TimeSpan.FromMinutes(30);
                newEnv.ProgressActions.OnDayChanged();
                newEnv.ProgressActions.OnUpdateTime();
                // At 30 minutes the timed quest, needing an hour, stays Active, while the night
                // completes the first quest and so activates the second.
                Assert.Equal(new[] { State.Completed, State.Active, State.Active }, loaded.Quests.Select(q => q.state));
                // The action on the loaded first quest counts exactly one application.
                Assert.Equal(1, ((CountingAction)loaded.Quests.First().quest.actions[0]).applied);
            });
        }

        [Fact]
        public void CompletingAQuestStartsTheQuestThatWaitsForIt()
        {
            MainThread.Run(() =>
            {
                var env = NewEnv();
                // With no completion conditions, the first quest completes as soon as its night
                // trigger activates it, in the same call.
                var first = Quest("first", Night(), new IConditionGetter[0]);
                var second = Quest("second", new IConditionGetter[] { Set(new QuestCompletedCondition(), "quest", first) }, Night());
                var story = StartStory(env, first, second);
                Assert.Equal(State.Available, story.Quests.Last().state);

                // One day change completes the first quest and, through its completion, activates
                // the second.
                env.ProgressActions.OnDayChanged();
                Assert.Equal(new[] { State.Completed, State.Active }, story.Quests.Select(q => q.state));
            });
        }

        [Fact]
        public void QuestWithoutTriggersIsActiveAtStartAndCompletesOnceWhenAllItsConditionsAreMet()
        {
            MainThread.Run(() =>
            {
                var env = NewEnv();
                var item = ScriptableObject.CreateInstance<Item>();
                var gotItems = Set(Set(Set(new ItemChangedCondition(), "item", item), "type", ItemChangedType.Add), "count", 2);
                var action = new CountingAction();
                var story = StartStory(env, Quest("quest", new IConditionGetter[0], new IConditionGetter[] { new NightCondition(), gotItems }, action));
                Assert.Equal(State.Active, story.Quests.Single().state);

                // Night alone meets only one of the two conditions, so the quest stays Active.
                env.ProgressActions.OnDayChanged();
                Assert.Equal(State.Active, story.Quests.Single().state);

                // Adding 2 of the item meets the count of 2; with both conditions met, the quest
                // completes and its action runs once.
                env.ProgressActions.OnItemChanged(new ItemInstance(item, 2), 2, ItemChangedType.Add);
                Assert.Equal(State.Completed, story.Quests.Single().state);
                Assert.Equal(1, action.applied);
            });
        }

        [Fact]
        public void InfiniteQuestStartsOverAfterEachCompletion()
        {
            MainThread.Run(() =>
            {
                var env = NewEnv();
                var action = new CountingAction();
                // Infinite makes each completion return the quest to Active, so every night
                // completes it again.
                var story = StartStory(env, Set(Quest("quest", new IConditionGetter[0], Night(), action), "Infinite", true));
                var changes = new List<State>();
                story.onQuestChangeState += q => changes.Add(q.state);

                env.ProgressActions.OnDayChanged();
                env.ProgressActions.OnDayChanged();
                Assert.Equal(2, action.applied);
                // Two nights give two Completed-then-Active pairs and two applications.
                Assert.Equal(new[] { State.Completed, State.Active, State.Completed, State.Active }, changes);
            });
        }

        [Fact]
        public void ChoiceSelectedOnTheStoryAppliesItsActionsToTheSession()
        {
            MainThread.Run(() =>
            {
                var env = NewEnv();
                // A story with no quests is enough for a choice to act on.
                var story = StartStory(env);
                var action = new CountingAction();
                var choice = Set(new StoryEventChoise(), "actions", new IStoryEventAction[] { action });

                // Selecting the choice applies its action once against the story's session.
                choice.Select(story);
                Assert.Equal(1, action.applied);
            });
        }
    }
}
