// Stand-in for UnityEngine.Debug: writes to the console and raises Application's log events.
// isDebugBuild is true unless the environment variable UNITY_DEBUG_BUILD is 0 or false.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly bool debugBuild = !(Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") is string setting)
            || !(setting == "0" || setting.Equals("false", StringComparison.OrdinalIgnoreCase));

        public static bool isDebugBuild
        {
            get { return debugBuild; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// This stub drops context, unlike Unity, which uses it to point the editor at that object.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        /// <summary>Lines are drawn in the editor's scene view only; a player draws nothing.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void LogException(Exception exception)
        {
            Application.RaiseLog(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        private static void Write(LogType type, object message)
        {
            Application.RaiseLog(message == null ? "Null" : message.ToString(), new System.Diagnostics.StackTrace(2, true).ToString(), type);
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }
}
