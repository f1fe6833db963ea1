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
    /// The callback runs first, so the choice is applied with its window closed and the HUD's keys
    /// free (a window it opens is not refused).
    /// </summary>
    public void OnSelect()
    {
        if(selectAction != null)
            selectAction();
        choise.Select(R.game.story);   
    }
}
