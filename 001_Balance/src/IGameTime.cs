using System;

/// <summary>
/// Any class implementing this interface can obtain the current game time
/// </summary>
public interface IGameTime
{
    /// <summary>
    /// Current time in game (it differs from real time).
    /// When game is paused time is stopped.
    /// </summary>
    TimeSpan InGameTime { get; }

    /// <summary>
    /// Time since game start in seconds.
    /// </summary>
    double TimeSinceStartInSec { get;}
}

public interface IGameTimeScheduler
{
    /// <summary>
    /// The plain and post-update lists are scheduled separately; remove an object from the same
    /// list it was added to.
    /// </summary>
    void Schedule(IUpdatable obj);
    void Unschedule(IUpdatable obj);

    void SchedulePostUpdate(IUpdatable obj);
    void UnschedulePostUpdate(IUpdatable obj);

    void Stop();
    void Continue();

    /// <summary>
    /// Changes how fast game time runs compared with real time.
    /// </summary>
    void ScaleTime(float scale);

    bool IsStopped();
}

public interface IUpdatable
{
    /// <summary>
    /// Updates when time is forwarded by some clock.
    /// </summary>
    /// <param name="time">How many seconds of game time are elapsed since the previous update.</param>
    void UpdateTime(double time);
}
