/*
 * Profiler sample for a using block: New begins a named sample and Dispose ends it.
 */
using System;
using UnityEngine.Profiling;

public struct ProfilerSample : IDisposable
{
    public static ProfilerSample New(string name)
    {
        Profiler.BeginSample(name);
        return new ProfilerSample();
    }

    public void Dispose()
    {
        Profiler.EndSample();
    }
}
