/*
 * Assigns each entry a drawing order from an overlap test on projection points. Every pair is
 * compared, which is O(n²), to build "behind" links, and a depth-first walk then numbers the nodes
 * in post-order through the shared static counter.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public static class TopologicalSorting {

    private class BehindContainer {
        public ITopologicalEntry entry;
        public bool visited;
        public List<BehindContainer> behindEntries = new List<BehindContainer>();
    }

    static int sortingOrder;

    /// <summary>
    /// True only when l's start point is strictly below r's end point on both axes, for example
    /// start (0,0) against end (2,3).
    /// </summary>
    public static bool IsBehind(ITopologicalEntry l, ITopologicalEntry r) {
        return l.startProjectionPoint.x < r.endProjectionPoint.x && l.startProjectionPoint.y < r.endProjectionPoint.y;        
    }

    public static int Sort(IEnumerable<ITopologicalEntry> entries) {
        sortingOrder = 0;
        var ents = new List<BehindContainer>();

        foreach (var e in entries) {
            var entry = new BehindContainer();
            entry.entry = e;
            ents.Add(entry);
        }

        // First pass - order relation
        foreach (var e in ents) {
            foreach (var ent in ents) {
                if (e != ent) {
                    if (IsBehind(e.entry, ent.entry)) {
                        e.behindEntries.Add(ent);
                    }
                }
            }
        }

        // second pass perform depth first algorithm and order assignement
        foreach (var e in ents) {
            VisitNode(e);
        }
        return ents.Count;
    }

    /// <summary>
    /// An entry is numbered only after every entry it is behind, so entries further back get higher
    /// orders. Marking visited before recursing ends cycles, leaving their order arbitrary.
    /// </summary>
    static void VisitNode(BehindContainer behind) {
        if (!behind.visited) {
            behind.visited = true;
            foreach (var e in behind.behindEntries) {
                VisitNode(e);
            }
            behind.entry.topologicalOrder = sortingOrder++;
        }
    }
}
