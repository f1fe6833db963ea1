/*
 * Accepts a candidate only when the configured StoryQuest is among the quests of the story. That
 * story is reached through the holder's room, building and base. The candidate and the drop
 * history play no part.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Balance.TaskDropProbabilitySelector
{
    public class QuestTask : ITaskDropProbabilitySelector {
        [SerializeField]
        private StoryQuest quest;
        
        public bool IsMet(ObjectProbability<Task> p, ITaskHolder context, List<Task> dropped)
        {
            var story = context.room.Building.ArcticBase.Story;
            return story.Quests.FirstOrDefault(x => x.quest == quest) != null;
        }
    }
}
