using System;
using UnityEngine;

/// <summary>
/// Don't save this setting, because it should be always reinit in the first scene!
/// </summary>
public class CheatSettings : Balance.SingletonBalanceObject<CheatSettings>
{
    /// <summary>
    /// Runtime-only flags; NonSerialized keeps them out of saved data, so they start false on each
    /// run.
    /// </summary>
    [NonSerialized]
    public bool isGodMode;
    [NonSerialized]
    public bool softGodMode;
    [NonSerialized]
    public bool isFastTasks;
    [NonSerialized]
    public bool ShowAllStats;
    [NonSerialized]
    public bool hideDialog;
}
