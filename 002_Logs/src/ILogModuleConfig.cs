/// <summary>
/// Implemented by LogModuleConfig to provide mandatory fields to the logger.
/// The base LogModuleConfig class provides default methods.
/// </summary>
public interface ILogModuleConfig
{
    /// <summary>
    /// The name of this LogModuleConfig implementation. This may be shown in output,
    /// and does not affect how the logger uses the class.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Disables messages sent to this module. Messages are silently
    /// ignored if this is set to false.
    /// </summary>
    bool Enabled { get; }

    /// <summary>
    /// Determines which levels of messages are permitted to be logged.
    /// Setting specific flags on this enum lets you customize the log
    /// categories seen by the developer, which changes the behavior of this module
    /// only. For instance, adding new categories:
    ///
    /// LogLevels = LogLevel.Error | LogLevel.Warning | (LogLevel)(1 &lt;&lt; 8);
    ///
    /// </summary>
    LogLevel LogLevels { get; }
}

///<summary>
/// Defines the level of importance of a message passed to a log module.
/// Values may be combined into bit masks to set or test for multiple
/// LogLevels in one pass.
/// </summary>
/// <seealso cref="LogModuleConfig"/>
[System.Flags]
public enum LogLevel : int
{
    /// <summary>
    /// A mask of None blocks every message, because the bitwise test in Logger.Log always gives
    /// zero.
    /// </summary>
    None      = 0,      //!< Silences messages for this module.

    /// <summary>
    /// Each level is a single bit, so a mask can hold any mix of levels and custom values from bit
    /// 8 upward.
    /// </summary>
    Exception = 1 << 0, //!< Denotes an exception.
    Error     = 1 << 1, //!< Denotes an error that needs addressing to prevent instability or a crash.
    Warning   = 1 << 2, //!< Denotes a warning that may require addressing, but isn't preventing execution.
    Info      = 1 << 3, //!< Miscellaneous messages displayed in-editor and to console.
    Debug     = 1 << 4, //!< Miscellaneous messages that are only displayed on debug builds.
    Todo      = 1 << 5, //!< Displays only in the editor to track down pending work.
    Fatal     = 1 << 6, //!< Denotes an error the game cannot continue after.
    Verbose   = 1 << 7, //!< Detailed messages beyond Debug, for tracing.
    All       = ~0,     //!< Every bit, custom levels included: lets every message through.
}
