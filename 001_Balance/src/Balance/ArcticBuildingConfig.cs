/*
 * Balance asset that pairs a building template with the budget used to fill buildings made from
 * it.
 */
using UnityEngine;
using System;
using FullInspector;
using Balance;
using Object = UnityEngine.Object;

namespace Balance
{
    public class ArcticBuildingConfig : BalanceObject<ArcticBuildingConfig>
    {
        public BuildingTemplate template;
        public ArcticBudgetConfig budget;
    }
}
