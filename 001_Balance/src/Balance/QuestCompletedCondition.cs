/*
 * Builds a condition that is met once a given story quest is completed. The instance caches the
 * answer from env.story and refreshes it whenever ProgressActions calls OnUpdateState on a quest
 * change.
 */
using FullInspector;
using UnityEngine;

namespace Balance
{
    public class QuestCompletedCondition : IConditionGetter
    {
        [SerializeField]
        StoryQuest quest;

        public StoryQuest Quest { get { return quest; } }

        public ConditionInstance Create(IGameSessionEnvironment env)
        {
            return new QuestCompletedConditionInstance(env, this);
        }

        private class QuestCompletedConditionInstance : ConditionInstance, IProgressAction, IQuestChanedAction
        {
            [SerializeField]
            bool isMet;
            [SerializeField]
            QuestCompletedCondition condition;

            public QuestCompletedConditionInstance(IGameSessionEnvironment env, QuestCompletedCondition condition)
                : base(env)
            {
                this.condition = condition;
                // The cache is filled here because AddActions reads IsMet right after creation.
                // Without this call an already completed quest would read as unmet and be
                // registered.
                OnUpdateState();
            }

            public override void OnUpdateState()
            {
                isMet = env.story.IsQuestCompleted(condition.quest);
            }

            public override bool IsMet
            {
                get
                {
                    return isMet;
                }
            }
        }
    }
}
