using System;
using System.Globalization;

/// <summary>
/// Contains pertinent information about a single log message.
/// This information is passed around to log message processors (handlers), and can
/// be modified on-the-fly to customize or alter the message before the final output
/// is displayed to users or written to disk.
/// </summary>
public struct LogEvent
{
    /// <summary>
    /// The real-world time when this log message occurred.
    /// </summary>
    public DateTime realTime;

    /// <summary>
    /// The in-game time when this log message occurred.
    /// </summary>
    public float gameTime;

    /// <summary>
    /// The log module that this log message belongs to.
    /// </summary>
    public ILogModuleConfig logModuleConfig;

    /// <summary>
    /// The log verbosity for this message; some display or file formats may
    /// display this as an "importance" indicator.
    /// </summary>
    public LogLevel logLevel;

    /// <summary>
    /// The contents of this log message. Should be as descriptive as possible.
    /// Modify this field in-place to alter the text of the log message.
    /// </summary>
    public string message;

    /// <summary>
    /// An optional stack trace for this log message.
    /// Traces are mostly only provided for internal debugging purposes, but
    /// may occasionally have some use during development as well.
    /// </summary>
    public string stackTrace;

    /// <summary>
    /// Returns the formatted time of this log message.
    /// </summary>
    /// <param name="full">If true, a full timestamp is returned, including
    /// dates and timezone information. False provides a more condensed timestamp.</param>
    /// <returns>A string containing the real and in-game time.</returns>
    public string FormatTime(bool full) =>
        full
         ? string.Format(CultureInfo.InvariantCulture, "{0:o} ({1:0000.000})", realTime, gameTime)
         : string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff} {1:0000.000}", realTime, gameTime);

    /// <summary>
    /// Returns the condensed timestamp, as FormatTime(false).
    /// </summary>
    public string FormatTime() => FormatTime(false);
} // public struct
