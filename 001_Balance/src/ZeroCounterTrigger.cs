/*
 * Counter that raises its callback when it leaves zero (true) and when it comes back to zero
 * (false); ++ and -- step it. It converts to bool as isActive, true while the count is above zero.
 */
using System;

public class ZeroCounterTrigger
{
    private readonly Action<bool> onChange;
    private int counter;

    public ZeroCounterTrigger(Action<bool> onChange)
    {
        this.onChange = onChange;
    }

    public bool isActive
    {
        get { return counter > 0; }
    }

    public static ZeroCounterTrigger operator ++(ZeroCounterTrigger trigger)
    {
        if (++trigger.counter == 1)
            trigger.onChange(true);
        return trigger;
    }

    public static ZeroCounterTrigger operator --(ZeroCounterTrigger trigger)
    {
        if (--trigger.counter == 0)
            trigger.onChange(false);
        return trigger;
    }

    public static implicit operator bool(ZeroCounterTrigger trigger)
    {
        return trigger.isActive;
    }
}
