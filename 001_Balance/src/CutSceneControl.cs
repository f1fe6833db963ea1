/*
 * Plays a two-sided conversation. Init creates one portrait per distinct speaker name, then each
 * OnNext shows the next message, lights the speaker on its side and dims the other side. Closing
 * is redirected to OnNext, so the dialog only really closes after the last message, when
 * onComplete fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CutSceneControl : ControlWithDarkBack
{
    [SerializeField]
    protected Transform left;
    [SerializeField]
    protected Transform right;
    [SerializeField]
    protected Text heroName;
    [SerializeField]
    protected Text text;

    public event Action onComplete = delegate { };

    Balance.Speech[] conversation;
    int currentSpeech;

    Dictionary<string, CutSceneHeroView> heroes;

    CutSceneHeroView leftHero;
    CutSceneHeroView rightHero;

    protected override void Awake()
    {
        base.Awake();

        heroes = new Dictionary<string, CutSceneHeroView>();
    }

    public void Init(Balance.CutScene cutScene)
    {
        Init(cutScene.conversation);
    }

    public void Init(Balance.Speech[] conversation)
    {
        this.conversation = conversation;

        // The first left speaker and the first right speaker are placed dimmed on their sides,
        // with the right one mirrored. Any other speaker starts hidden and appears on its first
        // turn.
        foreach (var speech in conversation)
        {
            if (heroes.ContainsKey(speech.hero.name))
            {
                continue;
            }

            var hero = Scene.Instantiate(speech.hero.hero.asset);

            if (left.transform.childCount == 0 && speech.leftSide)
            {
                hero.Activate(left);
                hero.Deactivate();
            }
            else if (right.transform.childCount == 0 && !speech.leftSide)
            {
                hero.transform.InvertScaleX();
                hero.Activate(right);
                hero.Deactivate();
            }
            else
            {
                hero.Hide();
            }

            heroes.Add(speech.hero.name, hero);
        }

        OnNext();
    }

    public void OnNext()
    {
        // An empty conversation completes on the first call, straight from Init.
        if (conversation.Length == currentSpeech)
        {
            onComplete();
            base.DoClose();
            return;
        }

        var speech = conversation[currentSpeech];
        
        text.text = speech.message;
        heroName.text = speech.hero.heroName;

        var hero = heroes[speech.hero.name];

        // A different hero already on the same side is hidden, while the hero on the opposite side
        // is dimmed rather than hidden.
        if (speech.leftSide)
        {
            if (leftHero != null && leftHero != hero)
            {
                leftHero.Hide();
            }

            leftHero = hero;

            if (rightHero != null)
            {
                rightHero.Deactivate();
            }
        }
        else
        {
            if (rightHero != null && rightHero != hero)
            {
                rightHero.Hide();
            }

            rightHero = hero;

            if (leftHero != null)
            {
                leftHero.Deactivate();
            }
        }

        hero.Activate(speech.leftSide ? left : right);

        ++currentSpeech;
    }

    /// <summary>
    /// A close request advances the conversation; only the end of the conversation reaches the base
    /// close.
    /// </summary>
    protected override void DoClose()
    {
        OnNext();
    }
}
