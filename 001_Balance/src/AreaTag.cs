/*
 * Three tags for an area: mirrored, not mirrored, or removable.
 */
using UnityEngine;

public enum AreaTag
{
    Mirrored, NotMirrored, Removable
}
