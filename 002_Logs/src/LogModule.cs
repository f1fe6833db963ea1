using System.Diagnostics;

/// <summary>
/// Main class making LogModule available to user code.
/// Simply uses the static methods provided to log error, warning and info messages.
/// </summary>
/// <typeparam name="TLogModuleConfig">A required CRTP parameter; this should be
/// set to the type of the class deriving from LogModuleConfig:
/// <code>
/// using LogModuleConfigs;
///
/// class MyLogConfig : LogModuleConfig&lt;MyLogConfig&gt; { }
/// </code>
/// </typeparam>
public class LogModule<TLogModuleConfig> where TLogModuleConfig : LogModuleConfig<TLogModuleConfig>, new()
{
    /// <summary>
    /// Routing single objects through "{0}" formats them without treating their text as a format
    /// string.
    /// </summary>
    private const string kObjectFormat = "{0}";

    /// <summary>
    /// Logs an error message to the logger, including a stack trace.
    /// You may halt the execution of your game asynchronously when
    /// an error has been logged to simplify debugging.
    /// </summary>
    /// <param name="obj">An object to log to the system logger.</param>
    /// <seealso cref="LogModuleConfig"/>
    public static void e(object obj)
    {
        // A lone object goes through the args path, so a null object logs as empty text.
        Logger.Log<TLogModuleConfig>(LogLevel.Error, null, kObjectFormat, obj);
    }

    /// <inheritdoc cref="e(object)"/>
    /// <param name="args">Formatting arguments passed to the logger. Follows the ruleset provided
    /// by String.Format.</param>
    public static void e(string format, params object[] args)
    {
        // The format string must match args; a mismatch throws FormatException inside Logger.Log.
        Logger.Log<TLogModuleConfig>(LogLevel.Error, null, format, args);
    }

    /// <summary>
    /// Logs a warning message to the logger, including a stack trace.
    /// Messages are colored differently to errors.
    /// </summary>
    /// <param name="obj">An object to log to the system logger.</param>
    public static void w(object obj)
    {
        Logger.Log<TLogModuleConfig>(LogLevel.Warning, null, kObjectFormat, obj);
    }

    /// <inheritdoc cref="w(object)"/>
    /// <param name="args">Formatting arguments passed to the logger. Follows the ruleset provided
    /// by String.Format.</param>
    public static void w(string format, params object[] args)
    {
        Logger.Log<TLogModuleConfig>(LogLevel.Warning, null, format, args);
    }

    /// <summary>
    /// Logs an information message to the logger; does not include a stack trace
    /// by default.
    /// Informational messages are distinct from warnings and errors.
    /// </summary>
    /// <param name="obj">An object to log to the system logger.</param>
    public static void i(object obj)
    {
        Logger.Log<TLogModuleConfig>(LogLevel.Info, null, kObjectFormat, obj);
    }

    /// <inheritdoc cref="i(object)"/>
    /// <param name="args">Formatting arguments passed to the logger. Follows the ruleset provided
    /// by String.Format.</param>
    public static void i(string format, params object[] args)
    {
        Logger.Log<TLogModuleConfig>(LogLevel.Info, null, format, args);
    }

    /// <summary>
    /// Logs a debug message to the logger with a distinct color; only
    /// logged when Debug.isDebugBuild is true, which is the case only in the
    /// editor and debug builds of your game.
    /// Debug messages are used to show information primarily useful to developers.
    /// </summary>
    /// <param name="obj">An object to log to the system logger.</param>
    public static void d(object obj)
    {
        // Checked here as well as by the module mask, so release builds skip even the logging
        // call.
        if (Logger.IsDebugBuild)
            Logger.Log<TLogModuleConfig>(LogLevel.Debug, null, kObjectFormat, obj);
    }

    /// <inheritdoc cref="d(object)"/>
    /// <param name="args">Formatting arguments passed to the logger. Follows the ruleset provided
    /// by String.Format.</param>
    public static void d(string format, params object[] args)
    {
        if (Logger.IsDebugBuild)
            Logger.Log<TLogModuleConfig>(LogLevel.Debug, null, format, args);
    }

    /// <summary>
    /// Logs a log-to-do message to the logger - the message will only be logged in the Unity editor,
    /// providing a method to track down what problem you the developer are currently
    /// working on.
    /// </summary>
    /// <param name="obj">An object to log to the system logger.</param>
    public static void TODO(object obj)
    {
        if (Logger.IsEditor)
            Logger.Log<TLogModuleConfig>(LogLevel.Todo, null, kObjectFormat, obj);
    }

    /// <inheritdoc cref="TODO(object)"/>
    /// <param name="args">Formatting arguments passed to the logger. Follows the ruleset provided
    /// by String.Format.</param>
    public static void TODO(string format, params object[] args)
    {
        if (Logger.IsEditor)
            Logger.Log<TLogModuleConfig>(LogLevel.Todo, null, format, args);
    }
} // public class
