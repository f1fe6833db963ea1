// Stand-in for UnityEngine.Application: the player's state and its log events.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static bool isEditor
        {
            get { return false; }
        }

        public static void Quit()
        {
            EngineHost.quitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
