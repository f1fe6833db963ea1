/*
 * Easing curves in the (time, start, change, duration) form: Function gives the value at time, going
 * from start at 0 to start + change at duration.
 */
using UnityEngine;

public static class EasingFunctions
{
    public enum Easing
    {
        Linear,
        QuadIn,
        QuadOut,
        QuadInOut,
        SineInOut
    }

    public static float Function(Easing easing, float time, float start, float change, float duration)
    {
        float t = time / duration;
        switch (easing)
        {
            case Easing.QuadIn:
                return start + change * t * t;
            case Easing.QuadOut:
                return start - change * t * (t - 2f);
            case Easing.QuadInOut:
                return start + change * (t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t));
            case Easing.SineInOut:
                return start + change * (1f - Mathf.Cos(Mathf.PI * t)) / 2f;
            default:
                return start + change * t;
        }
    }
}
