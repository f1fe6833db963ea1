/*
 * Application singleton that keeps the screen awake and turns off multi-touch when it wakes;
 * Initialize marks the app ready at once.
 */
using System.Collections;
using Logs;
using UnityEngine;

public class GameApp : GameApplication {

    public static new GameApp Instance {
        get {
            // Yields null when the shared GameApplication is not a GameApp, because as gives null
            // on a type mismatch.
            return SingletonPrefabObj<GameApplication>.Instance as GameApp;
        }
    }

    protected override void AwakeSingleton() {
        base.AwakeSingleton();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Input.multiTouchEnabled = false;
    }

    public override IEnumerator Initialize() {
        IsInitialized = true;
        yield break;
    }

    public void Restart() {
        IsInitialized = false;

        LogModule<LogModuleConfigs.Application>.e("TODO");
    }
}
