// Stand-in for Unity's debugging aids: Gizmos, GUI.Label with GUIStyle/GUIStyleState, and the
// profiler (UnityEngine.Profiling.Profiler and the older UnityEngine.Profiler). Gizmos and GUI draw
// into the editor's or the game's view, which this stand-in does not have: they keep their
// settings and draw nothing. The profiler's memory figures come from the garbage collector.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public TextAnchor alignment { get; set; }

        public int fontSize { get; set; }
    }

    public class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    /// <summary>The profiler's older place; its memory figures, in bytes.</summary>
    public static class Profiler
    {
        public static uint GetTotalAllocatedMemory()
        {
            return (uint)GC.GetTotalMemory(false);
        }

        /// <summary>The memory the process holds, used or not.</summary>
        public static uint GetTotalReservedMemory()
        {
            return (uint)Environment.WorkingSet;
        }

        /// <summary>The collector tells only the bytes in use, so that is the heap's size here.</summary>
        public static uint GetMonoHeapSize()
        {
            return (uint)GC.GetTotalMemory(false);
        }

        public static uint GetMonoUsedSize()
        {
            return (uint)GC.GetTotalMemory(false);
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Named samples of the code's running time. Nothing records them here, but every
    /// EndSample must close a BeginSample, as in Unity, or an error is logged.</summary>
    public static class Profiler
    {
        private static readonly Stack<string> open = new Stack<string>();

        public static void BeginSample(string name)
        {
            open.Push(name);
        }

        public static void EndSample()
        {
            if (open.Count == 0)
                Debug.LogError("Non matching Profiler.EndSample (BeginSample and EndSample count must match)");
            else
                open.Pop();
        }
    }
}
