namespace LogModuleConfigs
{
    /// <summary>
    /// The global module is the default module used if there are no other
    /// log modules specified. This is useful for quick debugging and allows you
    /// to begin logging messages immediately without adding many new files to the
    /// project structure.
    /// </summary>
    public class Global : LogModuleConfig<Global> { }
} // namespace
