/*
 * Config records for effects tied to entering and exiting. The container holds a list of
 * introducers and an action for each side. Each introducer either names a fixed effect or marks
 * itself as madness. It also carries the condition lists that decide when its effect may be
 * applied and when it may be cancelled.
 */
using FullInspector;
using UnityEngine;

[System.Serializable]
public class EffectIntroducerContainer
{
    public EffectIntroducer[] Enter { get; private set; }
    public Balance.ICharacterModifyAction OnEnter { get; private set; }

    public EffectIntroducer[] Exit { get; private set; }
    public Balance.ICharacterModifyAction OnExit { get; private set; }
}

[System.Serializable]
public class EffectIntroducer
{
    [InspectorHeader("             ")]
    [InspectorDivider]
    public bool isMadness;

    [SerializeField]
    [InspectorHideIf("isMadness")]
    private Balance.Effect effect;

    [SerializeField]
    private Balance.ITriggerCondition[] applyConditions;

    [SerializeField]
    private Balance.ITriggerCondition[] cancelConditions;

    /// <summary>
    /// GenEffect works only for madness introducers and GetEffect only for the others. Calling the
    /// wrong one logs an error and returns null.
    /// </summary>
    public Balance.Effect GenEffect(CharacterEntity context)
    {
        if (isMadness)
            return B.worldGeneration.MadnessManager.ChooseRandomMadness(context);

        LogModule<LogModuleConfigs.Global>.e("Can't gen not madness effect");
        return null;
    }

    public Balance.Effect GetEffect()
    {
        if (!isMadness)
            return effect;
        LogModule<LogModuleConfigs.Global>.e("Can't get madness effect");
        return null;
    }

    public bool CanApply(CharacterEntity character)
    {
        return CheckConditions(applyConditions, character);
    }

    public bool CanCancel(CharacterEntity character)
    {
        return CheckConditions(cancelConditions, character);
    }

    private bool CheckConditions(Balance.ITriggerCondition[] conditions, CharacterEntity character)
    {
        // A null or empty condition list counts as unmet. An introducer without apply conditions
        // therefore never applies, and one without cancel conditions never cancels. Otherwise
        // every condition must hold.
        if (conditions == null || conditions.Length == 0)
            return false;
        for (var i = 0; i < conditions.Length; i++)
        {
            if (!conditions[i].CanTrigger(character))
                return false;
        }
        return true;
    }
}
