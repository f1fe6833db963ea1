/*
 * Static gateway to the game session and tutorial controller singletons, both of which read as
 * null while Enabled is false; Enabled starts out true.
 */
using UnityEngine;


public static class R {
    public static bool Enabled { get; set; }

    public static uint Seed { get; set; }

    public static GameSessionControllersAggregator game {
        get { return Enabled ? SingletonComponent<GameSessionControllersAggregator>.Instance : null; }
    }

    public static TutorialController tutorialController {
        get { return Enabled ? SingletonComponent<TutorialController>.Instance : null; }
    }

    static R() {
        Enabled = true;
    }
}
