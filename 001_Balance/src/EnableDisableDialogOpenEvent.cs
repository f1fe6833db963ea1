/*
 * Enables or disables the dialog-opened event for one dialog type by passing the configured flag
 * to DialogOpenedCondition.
 */
using Balance;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

public class EnableDisableDialogOpenEvent : IStoryEventAction
{
    public DialogOpenedCondition.DialogType dialog;
    public bool enable = false;

    public override void Apply(IGameSessionEnvironment env)
    {
        DialogOpenedCondition.EnableDisableDialogEvent(dialog, enable);
    }
}
