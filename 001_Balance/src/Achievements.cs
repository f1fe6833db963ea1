/*
 * Balance object that gathers achievements into a set, so each achievement appears at most once.
 */
using Balance;
using System.Collections.Generic;
using UnityEngine;

public class Achievements : BalanceObject<Achievements>
{
    public HashSet<Achievement> Achs { get; private set; }
}
