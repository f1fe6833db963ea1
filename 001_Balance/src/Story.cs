/*
 * The story of one game session: a StoryQuestInstance for each quest and event of the world's
 * StoryList. It hears ProgressActions.OnActionConditionMet and moves a quest whose conditions are
 * all met to its next state; a completed quest runs its actions (and an Infinite one starts over),
 * a quest with choices for its new state opens the quest choice window, and every change raises
 * onQuestChangeState and tells ProgressActions that quests changed. Kept in the save: after loading,
 * SetEnv rebinds the instances to the new session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Balance;
using UnityEngine;

public class Story : IStory, IGameSessionEnvironmentHolder
{
    private class Log : LogModule<LogModuleConfigs.Global>
    { }

    [SerializeField]
    private List<StoryQuestInstance> quests = new List<StoryQuestInstance>();

    private StoryList storyList;

    private GameSessionEnvironment env;

    public event Action<StoryQuestInstance> onQuestChangeState;

    public Story(StoryList storyList, GameSessionEnvironment env)
    {
        this.storyList = storyList;
        this.env = env;
    }

    IGameSessionEnvironment IGameSessionEnvironmentHolder.env => env;

    public IEnumerable<StoryQuestInstance> Quests
    {
        get { return quests; }
    }

    /// <summary>
    /// Starts a new story: every quest and event becomes Available with its trigger conditions
    /// registered. The conditions read the built world, the game time and env.story, so the session
    /// calls this once those are set.
    /// </summary>
    public void Start()
    {
        env.ProgressActions.OnActionConditionMet += OnActionConditionMet;
        foreach (StoryQuest quest in storyList.quests.Concat(storyList.events))
        {
            var instance = new StoryQuestInstance(quest, StoryQuestInstance.State.Available, env, true);
            quests.Add(instance);
            // Conditions already met on creation move the quest on at once.
            if (instance.state != StoryQuestInstance.State.Available)
            {
                OnQuestChangeState(instance);
            }
        }
    }

    /// <summary>
    /// After loading: binds every quest and its restored conditions to the new session.
    /// </summary>
    public void SetEnv(GameSessionEnvironment env)
    {
        this.env = env;
        foreach (StoryQuestInstance instance in quests)
        {
            instance.SetEnv(env);
            instance.SetActionsAfterLoading();
        }
        env.ProgressActions.OnActionConditionMet += OnActionConditionMet;
    }

    public bool IsQuestCompleted(StoryQuest quest)
    {
        return quests.Any(x => x.quest == quest && x.state == StoryQuestInstance.State.Completed);
    }

    private void OnActionConditionMet(ProgressActions.ActionInfo action)
    {
        var instance = action.owner as StoryQuestInstance;
        if (instance == null || !quests.Contains(instance) || !instance.IsAllMet)
        {
            return;
        }

        instance.ToNextState();
        OnQuestChangeState(instance);
    }

    /// <summary>
    /// A completed Infinite quest starts over once here; if it completes again at once, it waits
    /// completed.
    /// </summary>
    private void OnQuestChangeState(StoryQuestInstance instance)
    {
        QuestChanged(instance);
        if (instance.state == StoryQuestInstance.State.Completed && instance.quest.Infinite)
        {
            instance.ToNextState();
            QuestChanged(instance);
        }
    }

    private void QuestChanged(StoryQuestInstance instance)
    {
        StoryQuest quest = instance.quest;
        if (!quest.disableLogging)
        {
            Log.i("Quest {0} state {1}", quest.name, instance.state);
        }

        if (instance.state == StoryQuestInstance.State.Completed && quest.actions != null)
        {
            foreach (IStoryEventAction action in quest.actions)
            {
                action.Apply(env);
            }
        }

        StoryEventChoise[] choises = instance.state == StoryQuestInstance.State.Active ? quest.activationChoises
            : instance.state == StoryQuestInstance.State.Completed ? quest.choises : null;
        if (quest.HasChoises && choises != null && choises.Length > 0)
        {
            SceneObj<GamePanel>.SceneInstance.LockedKeys = true;
            ControlModal.Show(B.res.windows.questChoiseWindow.asset).Init(instance, () => SceneObj<GamePanel>.SceneInstance.LockedKeys = false);
        }

        if (onQuestChangeState != null)
        {
            onQuestChangeState(instance);
        }
        env.ProgressActions.OnQuestChanged();
    }
}
