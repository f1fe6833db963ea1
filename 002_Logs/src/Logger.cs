using System;
using System.Collections.Generic;
using StackTrace = System.Diagnostics.StackTrace;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The singleton logger is responsible for handling all log messages written using
/// Log from LogModules. This class assumes that you are using the implementations
/// provided in the repository.
/// </summary>
[ExecuteInEditMode]
public class Logger : MonoBehaviour
{
    /// <summary>
    /// The logger is implemented as an internal log module itself.
    /// </summary>
    /// <remarks>
    /// This messes with recursive generic checks for Singleton, so it's better to define
    /// an empty type for it to inherit from.
    /// </remarks>
    public class UnityDebugLog : LogModuleConfig<UnityDebugLog>
    {
    } // public class

    /// <summary>
    /// We dedicate a log module for handling unresolved exceptions, letting you
    /// separate them from normal log output.
    /// </summary>
    public class UnresolvedException : LogModuleConfig<UnresolvedException>
    {
        /// <summary>
        /// This module only ever logs exceptions.
        /// </summary>
        public override LogLevel LogLevels { get => LogLevel.Exception; set { } }
    } // public class

    /// <summary>
    /// A message handler is simply a method that takes a log event.
    /// </summary>
    /// <param name="logEvent">A mutable log event.</param>
    public delegate void OnLogEventDelegate(ref LogEvent logEvent);

    /// <summary>
    /// Event callback used to propagate log events to any external display or logging services
    /// for this project.
    /// </summary>
    public static event OnLogEventDelegate OnLogEvent { add { logHandlers.Add(value); } remove { logHandlers.Remove(value); } }

    /// <summary>
    /// Is logging enabled for the current debug build?
    /// </summary>
    public static bool IsDebugBuild { get; private set; }

    /// <summary>
    /// Is logging enabled for the current Unity Editor instance?
    /// </summary>
    public static bool IsEditor { get; private set; }

    /// <summary>
    /// Guards only mainThreadActions; every other static field is touched from the main thread
    /// alone.
    /// </summary>
    private static readonly object lockObject  = new object();

    /// <summary>
    /// Captured by the static constructor, so it is whichever thread first touches Logger, taken to
    /// be the main thread.
    /// </summary>
    private static Thread                    mainThread;

    private static Queue<Action>             mainThreadActions;
    private static StringBuilder             stringBuilder;

    private static List<OnLogEventDelegate>  logHandlers;
    /// <summary>
    /// Holds handlers currently running, so a handler that logs does not re-enter itself and
    /// recurse without end.
    /// </summary>
    private static HashSet<OnLogEventDelegate> handlersInProcess;
    private static Logger                      instance;
    /// <summary>
    /// Set while this class itself writes to Unity's Debug log, so the Unity log hook ignores the
    /// echo instead of looping back in.
    /// </summary>
    [ThreadStatic]
    private static bool                        usingUnityDebugLog      = false;
    /// <summary>
    /// Stops a failure while logging an unhandled exception from being logged again recursively.
    /// </summary>
    private static bool                        handlingUnresolvedException = false;

    /// <summary>
    /// A static constructor simply guarantees all initialization is performed exactly once.
    /// </summary>
    static Logger()
    {
        IsDebugBuild                        = Debug.isDebugBuild;
        IsEditor                            = Application.isEditor;

        mainThread                          = Thread.CurrentThread;
        mainThreadActions                   = new Queue<Action>();
        stringBuilder                       = new StringBuilder();

        logHandlers                         = new List<OnLogEventDelegate>();
        handlersInProcess                   = new HashSet<OnLogEventDelegate>();

        // Both hooks are registered once, here, so adding them anywhere else would double every
        // message.
        AppDomain.CurrentDomain.UnhandledException += HandleUnresolvedException;
        Application.logMessageReceivedThreaded     += HandleUnityDebugLogMessage;

        // Only debug builds echo module messages to Unity's console; release builds reach external
        // handlers only.
        if (IsDebugBuild)
            OnLogEvent += LogEventToDebugLog;
    }

    /// <summary>
    /// This method is used to log messages to the console and handlers.
    /// </summary>
    /// <typeparam name="TLogModuleConfig">The type of the log module this
    /// message belongs to.</typeparam>
    /// <param name="logLevel">The importance level for this message.</param>
    /// <param name="msgOrFormat">The text of the message, or a format string.</param>
    /// <param name="args">Optional formatting arguments for
    /// <paramref name="msgOrFormat"/>.</param>
    internal static void Log<TLogModuleConfig>(LogLevel logLevel, string stackTrace, string msgOrFormat, params object[] args)
    where TLogModuleConfig : LogModuleConfig<TLogModuleConfig>, new()
    {
        // Calls to this method made off the main thread are considered asynchronous and
        // are buffered to be processed on the main thread next frame. This guarantees that
        // all callbacks are only ever invoked from the main thread, allowing them to safely
        // interact with the Unity API.
        if (Thread.CurrentThread != mainThread)
        {
            lock (lockObject)
            {
                // The trace must be taken now, on the calling thread; taken later in Update it
                // would show the replay path instead.
                if (string.IsNullOrEmpty(stackTrace))
                    stackTrace = GetStackTrace<TLogModuleConfig>(logLevel);

                // Replayed with the same arguments on the main thread, so the same Enabled and
                // level checks run there.
                mainThreadActions.Enqueue(
                    () => Log<TLogModuleConfig>(logLevel, stackTrace, msgOrFormat, args));
            }

            // Nothing is filtered off the main thread; disabled messages are still queued and
            // dropped only on replay.
            return;
        }

        // Update on the instance drains the queue, so it must exist before anything is buffered
        // for a later frame.
        EnsureLoggerGameObjectExists();

        var loggerConfig = LogModuleConfig<TLogModuleConfig>.Instance;
        // A message passes only if its one level bit is in the module's mask; Warning (4) against
        // a mask of 3 gives 0 and is dropped.
        if (! loggerConfig.Enabled || (loggerConfig.LogLevels & logLevel) == 0)
            return;


        // Build and format the message as needed.
        stringBuilder.Length = 0;

        // Unity messages already carry their own text, so only module messages get a prefix, such
        // as "[Global] ".
        if (typeof(TLogModuleConfig) != typeof(UnityDebugLog))
        {
            // Prefix the logger if we're not logging a Unity debug message.
            stringBuilder.AppendFormat("[{0}] ", loggerConfig.Name);
        }

        if (logLevel == LogLevel.Todo)
            stringBuilder.Append("TODO ");

        // With no args the text is appended raw, so braces in plain messages need no escaping;
        // with args it is a format string and can throw.
        if (args.Length == 0)
            stringBuilder.Append(msgOrFormat);
        else
            stringBuilder.AppendFormat(msgOrFormat, args);

        // Construct the log event once...
        LogEvent logEvent = new LogEvent()
        {
            realTime        = DateTime.Now,
            gameTime        = Time.unscaledTime,
            logModuleConfig = loggerConfig,
            logLevel        = logLevel,
            message         = stringBuilder.ToString(),
            stackTrace      = stackTrace ?? GetStackTrace<TLogModuleConfig>(logLevel),
        };

        // Invoke our handlers if present
        for (int i = 0; i < logHandlers.Count; ++i)
        {
            // Read by index each pass, so a handler added during dispatch also runs for this
            // message.
            var handler = logHandlers[i];

            // Skipping, rather than failing, means a handler that logs sees only the messages it
            // did not cause itself.
            if (handlersInProcess.Contains(handler))
                continue;

            handlersInProcess.Add(handler);

            try
            {
                handler(ref logEvent);
            }
            catch (Exception e)
            {
                // The flag stops the reported exception from coming back in as a new message; the
                // old value is kept in case this runs inside the Unity hook.
                bool oldValue       = usingUnityDebugLog;
                usingUnityDebugLog  = true;
                Debug.LogException(e);
                usingUnityDebugLog  = oldValue;
            }

            // Skipped if the catch block itself throws, which leaves the handler stuck in the set
            // and skipped for good.
            handlersInProcess.Remove(handler);

            // A handler removed during its own call shifts the list, so step back to reach the next
            // one.
            if (i < logHandlers.Count && logHandlers[i] != handler)
                --i;
        }
    }

    internal static string GetStackTrace<TLogModuleConfig>(LogLevel logLevel)
        where TLogModuleConfig : LogModuleConfig<TLogModuleConfig>, new()
    {
        // The frame counts trim the logger's own calls, so any added wrapper layer shifts what the
        // trace shows.
        StackTrace st;

        // Trim the stack trace if it was generated by the user.
        // This prevents self-references to the Log module from cluttering
        // up the results, on the assumption that the user already knows
        // they are calling it.
        if (typeof(TLogModuleConfig) == typeof(UnityDebugLog))
        {
            // Exceptions want to preserve the stack trace exactly.
            if (logLevel == LogLevel.Exception)
                st = new StackTrace(0, true);
            else
                st = new StackTrace(6, true);
        }
        else
        {
            // Three frames drop GetStackTrace, Logger.Log and the LogModule method, leaving the
            // caller's frame first.
            st = new StackTrace(3, true);
        }

        return st.ToString();
    }

    /// <summary>
    /// We also intercept log messages sent from within Unity using
    /// Debug.Log.
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="stackTrace"></param>
    /// <param name="type"></param>
    private static void HandleUnityDebugLogMessage(string condition, string stackTrace, LogType type)
    {
        // Messages this class wrote to Unity come back through here and are dropped to avoid
        // logging them twice.
        if (usingUnityDebugLog)
            return;

        LogLevel level;

        switch (type)
        {
            case LogType.Exception:
                level = LogLevel.Exception;
                break;

            case LogType.Assert:
            case LogType.Error:
                level = LogLevel.Error;
                break;

            case LogType.Warning:
                level = LogLevel.Warning;
                break;

            // Plain Log and any unlisted type map to Info.
            default:
                level = LogLevel.Info;
                break;
        }

        // Hooked to the threaded callback, so this flag can also be set and cleared from a
        // background thread.
        usingUnityDebugLog = true;

        // Only Unity exceptions keep Unity's own trace; other levels build a fresh one in
        // GetStackTrace.
        Log<UnityDebugLog>(level, level == LogLevel.Exception ? stackTrace : null, condition);

        usingUnityDebugLog = false;
    }

    /// <summary>
    /// We also intercept and handle any exceptions that happen
    /// in callbacks.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private static void HandleUnresolvedException(object sender, UnhandledExceptionEventArgs args)
    {
        if (handlingUnresolvedException)
            return;

        if (args == null)
            return;

        // ExceptionObject can be something that is not an Exception, which is ignored.
        if (!(args.ExceptionObject is Exception exception))
            return;

        handlingUnresolvedException = true;

        // Uses the exception's own trace, so one thrown elsewhere keeps its throw site.
        Log<UnresolvedException>(
            LogLevel.Exception,
            exception.StackTrace,
            $"{exception.GetType().FullName}: {exception.Message}");

        handlingUnresolvedException = false;
    }

    /// <summary>
    /// The default log message callback; outputs messages to Unity's built-in C# logger.
    /// </summary>
    /// <param name="logEvent">The log event.</param>
    private static void LogEventToDebugLog(ref LogEvent logEvent)
    {
        // If the log message is already formatted for Unity, we don't need to re-log it!
        if (usingUnityDebugLog || logEvent.logModuleConfig == UnityDebugLog.Instance)
            return;

        // Set so the Unity hook ignores the echo of this write.
        usingUnityDebugLog = true;

        switch (logEvent.logLevel)
        {
            // Unity has no separate exception call for a plain message, so exceptions go out as
            // errors.
            case LogLevel.Exception:
            case LogLevel.Error:
                Debug.LogError(logEvent.message);
                break;
            case LogLevel.Warning:
                Debug.LogWarning(logEvent.message);
                break;
            default:
                Debug.Log(logEvent.message);
                break;
        }

        usingUnityDebugLog = false;
    }

    /// <summary>
    /// Callbacks are processed from here.
    /// </summary>
    private void Update()
    {
        Queue<Action> actions;

        // The queue is copied and cleared under the lock, then run outside it, so actions that log
        // again queue for the next frame and cannot deadlock.
        lock (lockObject)
        {
            if (mainThreadActions.Count == 0)
                return;

            actions = new Queue<Action>(mainThreadActions);
            mainThreadActions.Clear();
        }

        if (actions == null)
            return;

        foreach (Action action in actions)
            action();
    }

    /// <summary>
    /// We require the singleton instance for issuing log messages, this method
    /// guarantees it exists.
    /// </summary>
    private static void EnsureLoggerGameObjectExists()
    {
        // Unity's overloaded bool test also treats a destroyed component as absent.
        if (instance)
            return;

        // Reuses a Logger already in the scene before making a new one, so Update is not run
        // twice.
        instance = GameObject.FindObjectOfType<Logger>();

        if (instance)
            return;

        GameObject loggerObject = new GameObject("[Logger]");
        // Kept out of saved scenes and the hierarchy; ExecuteInEditMode lets it drain the queue in
        // the editor as well.
        loggerObject.hideFlags  = HideFlags.HideAndDontSave | HideFlags.HideInInspector;

        instance = loggerObject.AddComponent<Logger>();
    }

    /// <summary>
    /// Runs on the main thread at startup, so the static constructor captures that thread and
    /// Update can drain messages queued by worker threads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeOnMainThread()
    {
        EnsureLoggerGameObjectExists();
    }
} // class
