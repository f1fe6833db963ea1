/*
 * Debug buttons that log every story quest with its state, or raise or lower the current zone's
 * anomaly by the serialized step, 0.1 by default.
 */
using UnityEngine;

public class QuestDebugListUI : MonoBehaviour
{
    [SerializeField]
    private float anomaly = 0.1f;

    public void OnPrint()
    {
        foreach (var item in R.game.story.Quests)
        {
            LogModule<LogModuleConfigs.Global>.i("Quest {0} state {1}", item.quest.name, item.state);
        }
    }

    public void AddAnomaly()
    {
        R.game.world.CurrentZone.Anomaly.Value += anomaly;
    }
    
    public void SubAnomaly()
    {
        R.game.world.CurrentZone.Anomaly.Value -= anomaly;
    }
}
