using LogModuleConfigs;

/// <summary>
/// Shorthand for the Global module, so callers can write Log.e, Log.w and so on with no config of
/// their own.
/// </summary>
public class Log : LogModule<Global>
{

} // public class
