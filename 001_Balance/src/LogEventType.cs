/*
 * What a StoryEventLog writes to the log; None is the unset value.
 */
public enum LogEventType
{
    None,
    AnomalySpawn
}
