using System;
using Balance;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One clickable choice inside a quest choice window.
/// </summary>
public class QuestChoisePlate : MonoBehaviour
{
    [SerializeField] private Text description;

    StoryEventChoise choise;
    Action selectAction;

    public void Init(StoryEventChoise choise, Action selectAction)
    {
        this.choise = choise;
        this.selectAction = selectAction;
        description.text = choise.description;
    }

    /// <summary>
    /// The choice is applied to the story first; the callback runs afterwards.
    /// </summary>
    public void OnSelect()
    {
        choise.Select(R.game.story);   
        if(selectAction != null)
            selectAction();
    }
}
