// Stand-in for Unity's player settings: Screen, Resolution, SleepTimeout, Cursor, CursorMode,
// CursorLockMode, QualitySettings, SystemInfo. The stand-in's display is a 1920x1080 screen;
// nothing is shown on it.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        private static readonly Resolution display = new Resolution { width = 1920, height = 1080 };

        public static int width { get; private set; } = display.width;

        public static int height { get; private set; } = display.height;

        public static bool fullScreen { get; set; } = true;

        /// <summary>There is no monitor to measure, so the density is unknown (0).</summary>
        public static float dpi
        {
            get { return 0f; }
        }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>The display's mode: the window's size while full screen.</summary>
        public static Resolution currentResolution
        {
            get { return fullScreen ? new Resolution { width = width, height = height } : display; }
        }

        /// <summary>The full-screen modes of the display, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                return new[] { 640, 800, 1024, 1280, 1366, 1600, 1920 }
                    .Select(w => new Resolution { width = w, height = w == 1366 ? 768 : w * 9 / 16 })
                    .ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        /// <summary>No cursor is drawn here, so its image has nowhere to show.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class QualitySettings
    {
        private static readonly string[] levels = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        private static int level = levels.Length - 1;

        public static string[] names
        {
            get { return (string[])levels.Clone(); }
        }

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            level = Math.Max(0, Math.Min(index, levels.Length - 1));
        }
    }

    public sealed class SystemInfo
    {
        /// <summary>Megabytes of memory: the machine's (from /proc/meminfo), or 0 where not known.</summary>
        public static int systemMemorySize
        {
            get
            {
                try
                {
                    string total = File.ReadAllLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:"));
                    return total == null ? 0 : (int)(long.Parse(total.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
                }
                catch (IOException)
                {
                    return 0;
                }
                catch (UnauthorizedAccessException)
                {
                    return 0;
                }
            }
        }

        /// <summary>A hex digest of the machine's name, the same on every run on one machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));
            }
        }
    }
}
