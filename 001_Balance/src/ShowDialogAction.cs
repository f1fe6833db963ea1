/*
 * Shows a spoken line for a character. The localization key is either fixed, drawn at random from
 * a common phrase list, or picked from numbered personal keys. Repeats of the same key can be
 * suppressed within a delay. The text is then displayed, written to the in-game log, and the key
 * is logged.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

public class ShowDialogAction : Balance.ICharacterModifyAction
{
    [SerializeField]
    private bool showDialogAnyway;

    [SerializeField]
    [InspectorShowIf("ShowPhraseKey")]
    private string phraseKey;

    [SerializeField]
    private float customTime;

    [SerializeField]
    private float deferedTime;

    [SerializeField]
    private bool usePhraseList;

    [SerializeField]        
    [InspectorShowIf("usePhraseList")]
    private bool usePersonalList;

    [SerializeField]
    [InspectorShowIf("ShowCommonPhraseList")]
    private Balance.DialogPhraseList phraseList;

    [SerializeField]
    private bool ApplyRepeatDelay;

    [SerializeField]        
    [InspectorShowIf("ApplyRepeatDelay")]
    private double RepeatDelay;

    /// <summary>
    /// The inspector shows phraseKey for a fixed key and also for a personal list, because personal
    /// keys are built from it.
    /// </summary>
    private bool ShowPhraseKey
    {
        get { return !usePhraseList || usePersonalList ; }
    }
    private bool ShowCommonPhraseList
    {
        get { return usePhraseList && !usePersonalList; }
    }


    public IEnumerable<Balance.ICharacterModifyAction> Handle(CharacterEntity context)
    {
        // && binds tighter than ||, so showDialogAnyway overrides only the fallen check. The
        // hideDialog cheat and a pending zone transition suppress the dialog regardless.
        if (!showDialogAnyway && context.Instance.IsFallen || B.gameSettings.cheats.hideDialog || SceneObj<GamePanel>.SceneInstance.NextZoneTransition)
            yield break;

        string key = phraseKey;
        if (usePhraseList)
        {
            if (!usePersonalList)
            {
                key = phraseList.phrases.RandomChoiceProbability(context.random).phrase;
            }
            else
            {
                // Personal keys have the form name_phraseKey_1, _2 and so on, and the loop stops
                // at the first missing number. For example, keys 1–3 give index 4, and Next(1, 4)
                // picks 1, 2 or 3. With no numbered keys, key stays phraseKey.
                var personalKey = context.Description.name + "_" + phraseKey + "_";
                var index = 1;
                while (LC.HasKey(personalKey + index))
                {
                    index++;
                }
                if (index > 1)
                {
                    var randomIndex = context.random.Next(1, index);
                    key = personalKey + randomIndex;
                }
            }
        }
        if (key != null && ApplyRepeatDelay)
        {
            // The panel's shared dictionary records when each key was last shown, so the delay
            // applies to every action using that key. A suppressed line does not refresh its
            // timestamp.
            var dict = SceneObj<GamePanel>.SceneInstance.lastPhraseTime;
            if (dict.ContainsKey(key))
            {
                if (R.game.env.TimeSinceStartInSec - dict[key] < RepeatDelay)
                    yield break;
            }
            dict[key] = R.game.env.TimeSinceStartInSec;
        }
        var text = LC.T(key);
        SceneObj<GamePanel>.SceneInstance.ShowDialog(context, context.Description, text, customTime, deferedTime);
        GamePanelLog.Print(new GameLogMessage(string.Format("{0}: \"{1}\"", context.Description.Caption, text), null), false);
        LogModule<LogModuleConfigs.Global>.i("{0} told {1}", context.Description.name, key);
    }
}
