using System.Linq;
using Logs.Internal;
using UnityEngine;

/// <summary>
/// Represents a log module. All messages sent to a log module may be either enabled or disabled.
/// Messages are partitioned into levels of importance by default; however custom levels may be added
/// via the LogLevel enum.
/// Must be recurred by all configuration classes; see LogModuleConfigs.Global for an example usage.
/// This class provides all of the core functionality to the logger and a mechanism to identify and order
/// log messages.
/// </summary>
/// <typeparam name="TLogModuleConfig">Constrains instances of LogModuleConfig to be named after
/// itself and recur the class. This is to ensure the singleton functionality is provided. So for instance,
/// class MyLogModuleConfig : LogModuleConfig&lt;MyLogModuleConfig&gt;. All classes in LogModuleConfigs are correct
/// examples of this syntax.</typeparam>
public abstract class LogModuleConfig<TLogModuleConfig>
    : Singleton<TLogModuleConfig> , ILogModuleConfig
    where TLogModuleConfig : LogModuleConfig<TLogModuleConfig>, new()
{
    /// <summary>
    /// Shouldn't really be exposed, but is needed since default class constructors are distinct
    /// from struct constructors. Only performs syntax checking, and sets defaults.
    /// </summary>
    protected LogModuleConfig()
    {
        // Throws if a class passes another type as its generic argument, so each module's
        // singleton is its own type.
        CRTPChecker.Check<TLogModuleConfig>(this);
        Enabled       = true;
        // Read when each module instance is made; debug builds allow all six levels, release
        // builds only the first three.
        LogLevels     = Logger.IsDebugBuild
            ? LogLevel.Exception | LogLevel.Error | LogLevel.Warning | LogLevel.Info | LogLevel.Debug | LogLevel.Todo
            : LogLevel.Exception | LogLevel.Error | LogLevel.Warning;
    }

    /// <inheritdoc cref="ILogModuleConfig.Name"/>
    public virtual string Name => typeof(TLogModuleConfig).Name;

    /// <inheritdoc cref="ILogModuleConfig.Enabled"/>
    public virtual bool Enabled { get; set; }

    /// <inheritdoc cref="ILogModuleConfig.LogLevels"/>
    public virtual LogLevel LogLevels { get; set; }
}
