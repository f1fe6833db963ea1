/*
 * Iso grid directions: four compass sides plus up and down.
 */
using UnityEngine;

public enum IsoDirection
{
    North, East, South, West,
    Up, Down,
}
