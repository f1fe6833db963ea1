/*
 * Modal that lists a story quest's choices as clones of a template plate and stops the game
 * scheduler until one is picked. Picking a choice closes the window, resumes the scheduler and
 * then runs the caller's callback.
 */
using System;
using Balance;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class QuestChoiseWindow : ControlModal
{
    [SerializeField] private Text caption;
    [SerializeField] private Text description;
    [SerializeField] private QuestChoisePlate choisePlate;

    private System.Action SelectAction;

    public void Init(StoryQuestInstance quest, System.Action selectAction)
    {
        // An active quest offers its activation choices; any other state offers its choices.
        foreach (var c in quest.state == StoryQuestInstance.State.Active ? quest.quest.activationChoises : quest.quest.choises)
        {
            var plate = Scene.Instantiate(choisePlate);
            plate.SetParent(choisePlate.transform.parent);
            plate.Init(c, OnSelect);
        }
        caption.text = quest.quest.caption;
        description.text = quest.state == StoryQuestInstance.State.Active
            ? quest.quest.activationDescription
            : quest.quest.description;

        // Hides the template itself, so only the clones are visible.
        choisePlate.SetActive(false);
        R.game.scheduler.Stop();
        SelectAction = selectAction;
    }

    void OnSelect()
    {
        base.DoClose();
        R.game.scheduler.Continue();
        if (SelectAction != null)
            SelectAction();
    }
    
    /// <summary>
    /// Left empty so that generic close requests do nothing; the window closes only through
    /// OnSelect, which calls the base close directly.
    /// </summary>
    protected override void DoClose()
    {
    }
}
