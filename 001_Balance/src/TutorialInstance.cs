/*
 * Holds a Tutorial reference and exposes IsActionCompleted, which returns false for every action.
 */
using UnityEngine;
using Balance;

public class TutorialInstance {
    public Tutorial tutorial;

    public bool IsActionCompleted(Balance.TutorialActions.TutorialActionBase action) {
        LogModule<LogModuleConfigs.Global>.TODO("Make IsActionCompleted");
        return false;
    }
}
