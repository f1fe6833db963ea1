/*
 * Returns start positions by a 1-based index that wraps around: index 4 with 3 positions gives the
 * first.
 */
using UnityEngine;
using FullSerializer;

public class StartCharacterPositions : MonoBehaviour
{
    [SerializeField]
    private Transform[] positions;

    public Vector3 GetStartPosition(int index)
    {
        return this.positions[(index - 1) % this.positions.Length].localPosition;
    }
}
