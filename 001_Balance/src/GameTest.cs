/*
 * Balance object holding test settings, namely a seed range and two debug flags; IsTest can be set
 * only inside the class.
 */
using UnityEngine;
using System;
using Balance;
using FullInspector;
public class GameTest : Balance.BalanceObject<GameTest>
{
    public static bool IsTest { get; private set; }

    [SerializeField]
    private Range<uint> seedsRange;
    [SerializeField]
    private bool debugInfo = true;
    [SerializeField]
    private bool debugGenTest = false;
}
