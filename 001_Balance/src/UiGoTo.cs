/*
 * Singleton that maps a navigation Target to its handler. MainMenu is the only target, any other
 * value is logged as an error, and GoToTarget returns null in every case.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

using UObject = UnityEngine.Object;

public class UIGoTo : SingletonComponent<UIGoTo>
{
    public enum Target
    {
        MainMenu,
    }

    /// <summary>
    /// Opens UI page in game or in app
    /// </summary>
    public ControlModal GoToTarget(Target target)
    {
        switch (target)
        {
            case Target.MainMenu:
                MainMenu();
                break;
            default:
                LogModule<LogModuleConfigs.Global>.e($"Unsupported goto target: {target}");
                break;
        }

        return null;
    }
    
    public void MainMenu()
    {
        LogModule<LogModuleConfigs.Global>.e("TODO");
    }

    protected override void AwakeSingleton() { }
}
