/*
 * Maps Unity's runtime platform to the app's Platform; desktop players count as Standalone.
 */
using UnityEngine;

public static class RuntimePlatformToPlatform
{
    public static Platform ToPlatform(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.LinuxPlayer:
                return Platform.Standalone;
            default:
                return Platform.Unknown;
        }
    }
}
