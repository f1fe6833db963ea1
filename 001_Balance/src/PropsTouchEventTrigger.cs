/*
 * Runs character actions on heroes touching a trigger collider. Enter runs on entry, Exit on
 * leaving or when the component is disabled, and Inside once a second while a hero is tracked. The
 * actions come from a shared PropsTouchEventAsset or from local fields, chosen by useAsset at each
 * access.
 */
using System.Collections.Generic;
using Balance;
using FullInspector;
using UnityEngine;

public class PropsTouchEventTrigger : BaseBehavior
{
    #region Параметры в редакторе

    [SerializeField]
    private bool useAsset;

    [SerializeField]
    private bool disableAfterEnter;
    
    [InspectorHideIf("useAsset")]
    [SerializeField]
    private ICharacterModifyAction enter;

    [SerializeField, InspectorHideIf("useAsset")]
    private ICharacterModifyAction exit;

    [SerializeField, InspectorHideIf("useAsset"), InspectorComment("Inside action will be executed every second")]
    private ICharacterModifyAction inside;

    [InspectorShowIf("useAsset")]
    [SerializeField]
    private BalanceRef<PropsTouchEventAsset> asset;

    #endregion

    private List<Hero> heroes = new List<Hero>();

    private ICharacterModifyAction Enter
    {
        get
        {
            return this.useAsset ? this.asset.balanceObject.enter : this.enter;
        }
    }

    private ICharacterModifyAction Exit
    {
        get
        {
            return this.useAsset ? this.asset.balanceObject.exit : this.exit;
        }
    }

    private ICharacterModifyAction Inside
    {
        get
        {
            return this.useAsset ? this.asset.balanceObject.inside : this.inside;
        }
    }

    private void Start()
    {
        // Starts at once and repeats every second for the heroes tracked at that moment.
        this.InvokeRepeating("OnInside", 0.0f, 1.0f);
    }

    private void OnInside()
    {
        this.heroes.ForEach(h => h.Entity.HandleAction(this.Inside));
    }

    private void OnTriggerEnter(Collider other)
    {
        // Without an Enter action the hero is never tracked, so Inside and the Exit sent on
        // disable both skip it.
        if (Enter == null)
            return;
        var hero = other.gameObject.GetComponent<Hero>();
        if (hero == null)
            return;
        hero.Entity.HandleAction(this.Enter);
        // Deactivating the object runs OnDisable, which sends Exit to heroes tracked earlier and
        // clears the list; the hero that just entered is not added.
        if (this.disableAfterEnter)
            this.gameObject.SetActive(false);
        else
            this.heroes.Add(hero);
    }

    private void OnTriggerExit(Collider other)
    {
        // With no Exit action the hero also stays in the list.
        if (Exit == null)
            return;

        var hero = other.gameObject.GetComponent<Hero>();
        if (hero == null)
            return;
        hero.Entity.HandleAction(this.Exit);
        this.heroes.Remove(hero);
    }

    private void OnDisable()
    {
        if (this.heroes == null)
            return;
        foreach (var hero in this.heroes)
        {
            // Skips heroes whose Unity objects were destroyed while still tracked.
            if (hero == null)
                continue;
            hero.Entity.HandleAction(this.Exit);
        }
        this.heroes.Clear();
    }
}
