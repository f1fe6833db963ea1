/*
 * Story progress: checks whether a quest is completed, lists quest instances and raises an event
 * when a quest changes state.
 */
using System;
using System.Collections.Generic;
using Balance;

public interface IStory
{
    bool IsQuestCompleted(StoryQuest quest);
    event Action<StoryQuestInstance> onQuestChangeState;
    IEnumerable<StoryQuestInstance> Quests { get; }
}
