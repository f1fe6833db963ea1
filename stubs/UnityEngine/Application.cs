// Stand-in for UnityEngine.Application: the player's state, folders and log events.
// The folders lie under the environment variable UNITY_PLAYER_PATH, by default the folder
// "Player" in the working folder: persistentDataPath is <that>/Persistent, temporaryCachePath
// <that>/Temp, and dataPath (the game's shipped data) <that>/Data unless UNITY_DATA_PATH names
// another folder; streamingAssetsPath is <dataPath>/StreamingAssets.
// The player settings identifier and version come from UNITY_APP_IDENTIFIER and
// UNITY_APP_VERSION, by default "Program" and "1.0".
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        private static readonly string playerPath = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PLAYER_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "Player"));

        public static bool isEditor
        {
            get { return false; }
        }

        public static string identifier
        {
            get { return Environment.GetEnvironmentVariable("UNITY_APP_IDENTIFIER") ?? "Program"; }
        }

        public static string version
        {
            get { return Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0"; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
        }

        public static string dataPath
        {
            get { return Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is string path ? Path.GetFullPath(path).Replace('\\', '/') : Folder("Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static string persistentDataPath
        {
            get { return Folder("Persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("Temp"); }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static StackTraceLogType stackTraceLogType { get; set; } = StackTraceLogType.ScriptOnly;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineHost.quitRequested = true;
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(playerPath, name);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? condition : type == LogType.Exception ? type + ": " + condition + "\n" + stackTrace : type + ": " + condition);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public enum StackTraceLogType
    {
        None,
        ScriptOnly,
        Full,
    }
}
