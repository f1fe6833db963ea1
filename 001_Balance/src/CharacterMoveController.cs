/*
 * Tracks which hero is selected and turns clicks or scripted destinations into movement orders.
 * Selection changes go through CurrentCharacter, which deselects the old hero, selects the new one
 * and raises OnChangeSelection. SetCharacterTarget falls back to the selected hero when none is
 * passed, and refuses orders to busy or immobile heroes. SetDestinationWithDelay waits in a
 * coroutine, then calls SetCharacterTarget for the selected hero or for every squad hero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterMoveController : SceneObj<CharacterMoveController> {
    private Hero currentCharacter;

    public event Action<Hero> OnChangeSelection;

    public Hero CurrentCharacter
    {
        get { return currentCharacter; }
        // Raises OnChangeSelection even when the new value is null or the same hero.
        set
        {
            if (currentCharacter != null)
                currentCharacter.RemoveSelection();
            currentCharacter = value;
            if (currentCharacter != null)
                currentCharacter.SelectCharacter();
            if (OnChangeSelection != null)
                OnChangeSelection(currentCharacter);
        }
    }

    public void MoveToPoints(List<InteractionPoint> points, TaskInstance button, Hero hero)
    {
        hero.SetTargetPoints(points, button);
    }

    /// <summary>
    /// Sorts points by straight-line distance from the hero, nearest first, before handing the list
    /// on.
    /// </summary>
    public void SortAndMoveToNearestPoints(IEnumerable<InteractionPoint> points, TaskInstance button, Hero hero)
    {
        var list = points.OrderBy(
            point => Vector3.Distance(hero.transform.position, point.transform.position)
            ).ToList();
        MoveToPoints(list, button, hero);
    }

    public void SelectCharacter(Hero selection, bool withSound = true)
    {
        if (withSound) SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.characterSelect);
        CurrentCharacter = selection;
    }

    /// <summary>
    /// Clears the field directly, bypassing the setter, so OnChangeSelection is not raised here.
    /// </summary>
    public void DeselectAnyCharacter()
    {
        if (CurrentCharacter != null)
        {
            CurrentCharacter.RemoveSelection();
            currentCharacter = null;
        }
    }

    private List<Hero> characters = new List<Hero>();

    public void Add(Hero selection)
    {
        characters.Add(selection);
    }

    public void Remove(Hero selection)
    {
        characters.Remove(selection);
    }

    /// <summary>
    /// Sets the character target. If Hero specified, then selected Hero if null or another hero if hero not null.
    /// </summary>
    /// <param name="mousePos">Mouse position.</param>
    public void SetCharacterTarget(Vector3 mousePos, Hero hero = null)
    {
        // An explicit hero marks a scripted order, for which refusals are silent; orders for the
        // selected hero show a tooltip and play a sound when refused.
        var cancelTip = (hero != null);
        hero = hero ?? CurrentCharacter;

        var entity = hero != null ? hero.Entity : null;
        // Nothing happens when no hero is available or while manual control is on.
        if (hero != null && !InputController.IsManualControl)
        {
            // The hero counts as busy while deciding, while it has an active task, or while an
            // item task is registered for its entity without an active task yet.
            if (hero.MakingDecision != null || entity.ActiveTask != null ||
                (entity.Items.ItemTasks.ContainsKey(entity) && entity.ActiveTask == null))
            {
                if (cancelTip)
                    return;
                GlobalTextTooltip.Show(LC.T("hero_busy_description"));
                SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantMoveToTargetClick);
                return;
            }

            // A hero that cannot move may still go when TakeFlashlight is set.
            if (!hero.CanMove && !hero.TakeFlashlight)
            {
                if (cancelTip)
                    return;
                GlobalTextTooltip.Show(LC.T("hero_cant_move_description"));
                SingletonComponent<SoundManager>.Instance.PlaySound(B.gameSettings.soundSettings.cantMoveToTargetClick);
                return;
            }
        	
            hero.SetTargetPoint(mousePos);
        }
    }

    public void SetDestinationWithDelay(Vector3[] points, float delay, bool selectedHero)
    {
        StartCoroutine(SetDestinationWithDelayCoroutine(points, delay, selectedHero));
    }

    /// <summary>
    /// points must hold at least one entry.
    /// </summary>
    private System.Collections.IEnumerator SetDestinationWithDelayCoroutine(Vector3[] points, float delay, bool selectedHero)
    {
        yield return new WaitForSeconds(delay);
        int counter = 0;
        if (selectedHero)
        {
            SetCharacterTarget(points[0]);
        }
        else
        {
            foreach (CharacterEntity hero in R.game.world.squad.Heroes)
            {
                // This equals counter % points.Count(), so heroes cycle through the points: with 3
                // points and 5 heroes they get 0, 1, 2, 0, 1.
                int index = (counter + points.Count()) % points.Count();
                SetCharacterTarget(points[index], (Hero) hero.Instance);
                counter++;
            }
        }
    }
}
