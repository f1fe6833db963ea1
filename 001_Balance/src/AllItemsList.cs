/*
 * Balance asset that holds the list of all items, editable in the inspector.
 */
using Balance;
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

public class AllItemsList : BalanceObject<AllItemsList>
{
    public List<Item> allItems;

    [InspectorButton]
    public void RefreshItems()
    {
    }
}
