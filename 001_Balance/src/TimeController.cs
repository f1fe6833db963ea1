/*
 * Scene component that gives UI the in-game time of the running session.
 */
using System;
using UnityEngine;

public class TimeController : MonoBehaviour
{
    public TimeSpan InGameTime
    {
        get { return R.game.env.InGameTime; }
    }
}
