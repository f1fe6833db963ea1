/*
 * Room prop list that caps how many props of each CommonProps kind may be added. The first CanAdd
 * for a kind seeds its remaining count with amount, and each Add spends one. With amount 2, two
 * adds succeed and the third throws.
 */
using System;
using System.Collections.Generic;
using Balance;

public class RoomPropsContainer : List<PropsEntity>
{
    private Dictionary<Balance.CommonProps, int> propsCount = new Dictionary<CommonProps, int>();
    private readonly RoomEntity room;

    public RoomPropsContainer(RoomEntity room)
    {
        this.room = room;
    }

    public void Add(PropsEntity prop, int amount)
    {
        if (!CanAdd(prop.Props, amount))
            throw new InvalidOperationException("Check whether is possible to add new prop at first!");

        propsCount[prop.Props]--;
        
        prop.room = this.room;
        this.Add(prop);
    }

    public Boolean CanAdd(CommonProps prop, int amount)
    {
        int count;
        if (!propsCount.TryGetValue(prop, out count))
        {
            count = amount;
            propsCount[prop] = count;
        }
        return count > 0;
    }
}
