/*
 * Holds the inspector-assigned settings objects and publishes each one twice: through a read-only
 * property and as the shared SingletonBalanceObject instance, so other code can reach them either
 * way.
 */
using Balance;
using UnityEngine;

public class GameBalanceSingletones : SingletonComponent<GameBalanceSingletones> {

    [SerializeField]
    private GameSettings gameSettingInternal;
    public GameSettings GameSettings { get; private set; }

    [SerializeField]
    private UISettings uiSettingInternal;
    public UISettings UISettings { get; private set; }

    [SerializeField]
    private CheatSettings cheatSettingInternal;
    public CheatSettings CheatSettings { get; private set; }

    [SerializeField]
    private BalanceObjectsRuntimeCache balanceObjectsRuntimeCache;
    public BalanceObjectsRuntimeCache BalanceObjects { get; private set; }

    protected override void AwakeSingleton()
    {
        // The shared instances are set only once this singleton has woken; reading them earlier
        // gets whatever was assigned before.
        Reset();
    }

    /// <summary>
    /// Calling this again reapplies the serialized objects and replaces any instance assigned
    /// elsewhere in the meantime.
    /// </summary>
    public void Reset()
    {
        GameSettings = gameSettingInternal;
        UISettings = uiSettingInternal;
        CheatSettings = cheatSettingInternal;
        BalanceObjects = balanceObjectsRuntimeCache;

        SingletonBalanceObject<GameSettings>.Instance = GameSettings;
        SingletonBalanceObject<UISettings>.Instance = UISettings;
        SingletonBalanceObject<CheatSettings>.Instance = CheatSettings;
        SingletonBalanceObject<BalanceObjectsRuntimeCache>.Instance = BalanceObjects;
    }
}
