/*
 * An entry ordered by topology, with start and end projection points.
 */
using UnityEngine;

public interface ITopologicalEntry
{
    int topologicalOrder { get; set; }
    Vector2 startProjectionPoint { get; }
    Vector2 endProjectionPoint { get; }
}
