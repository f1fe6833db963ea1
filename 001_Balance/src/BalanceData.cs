/*
 * Holds every balance object, grouped by exact runtime type and then keyed by its name.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

[Balance.BalanceUsePublicField]
public class BalanceData
{
    public Dictionary<System.Type, Dictionary<string, Balance.BalanceObject>> Objects = new Dictionary<Type, Dictionary<string, Balance.BalanceObject>>();
}
