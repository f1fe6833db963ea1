/*
 * Furniture props type bound to a PropsEntity that adds no members.
 */
using FullInspector;
using UnityEngine;
using Balance;

public class Furniture : IProps<PropsEntity>
{   
}
