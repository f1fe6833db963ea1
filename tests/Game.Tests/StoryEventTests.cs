using System;
using System.Collections.Generic;
using System.Linq;
using Balance;
using UnityEngine;
using Xunit;
using State = StoryQuestInstance.State;

namespace Game.Tests
{
    /// <summary>Story events, conditions and actions as the world session runs them.</summary>
    public class StoryEventTests
    {
        private static readonly PlayerStatTag gamesWon = new PlayerStatTag { name = "games_won" };

        internal static void RunGameHours(double hours)
        {
            double end = R.game.env.InGameTime.TotalHours + hours;
            for (int frame = 0; frame < 10000 && R.game.env.InGameTime.TotalHours < end; frame++)
                EngineHost.Frame();
        }

        [Fact]
        public void StoryInWorldTheClockMovesTheShippedQuestOnAndItsActionSetsAStat()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var quest = R.game.story.Quests.Single(q => q.quest.name == "Story_Watch");
                var states = new List<State>();
                R.game.story.onQuestChangeState += q => states.Add(q.state);
                int before = SDK.Instance.GetStat(gamesWon);
                Assert.Equal(State.Available, quest.state);

                RunGameHours(1.5);
                Assert.Equal(State.Active, quest.state);
                RunGameHours(1);
                Assert.Equal(new[] { State.Active, State.Completed }, states);
                Assert.Equal(before + 1, SDK.Instance.GetStat(gamesWon));
            });
        }
    }
}
