/*
 * The game clock of a session. The session ticks it once a frame with the frame's delta time;
 * unless stopped it moves game time on (by the ScaleTime factor), updates the scheduled objects,
 * then the post-update ones, then the progress conditions on time, and on the day ones when a new
 * in-game day begins. In-game time runs B.gameSettings.timeScale minutes per second of game time.
 */
using System;
using System.Collections.Generic;
using Balance;

public class GameTimeScheduler : IGameTimeScheduler, IGameTime
{
    private class Log : LogModule<LogModuleConfigs.Global>
    { }

    readonly ProgressActions progress;

    readonly List<IUpdatable> scheduled = new List<IUpdatable>();
    readonly List<IUpdatable> postUpdate = new List<IUpdatable>();

    /// <summary>
    /// Stop and Continue nest: the clock runs again once every Stop has had its Continue.
    /// </summary>
    int stopCount;
    float scale = 1f;
    int day;

    public GameTimeScheduler(ProgressActions progress, double timeSinceStartInSec)
    {
        this.progress = progress;
        TimeSinceStartInSec = timeSinceStartInSec;
        day = InGameTime.Days;
    }

    public double TimeSinceStartInSec { get; private set; }

    public TimeSpan InGameTime
    {
        get { return TimeSpan.FromMinutes(TimeSinceStartInSec * B.gameSettings.timeScale); }
    }

    public void Tick(float deltaTime)
    {
        if (IsStopped())
            return;

        double dt = deltaTime * scale;
        TimeSinceStartInSec += dt;

        // Copies, so objects may schedule or unschedule during the loop; one unscheduled meanwhile
        // is skipped.
        foreach (var obj in scheduled.ToArray())
            if (scheduled.Contains(obj))
                obj.UpdateTime(dt);

        foreach (var obj in postUpdate.ToArray())
            if (postUpdate.Contains(obj))
                obj.UpdateTime(dt);

        progress.OnUpdateTime();

        var newDay = InGameTime.Days;
        if (newDay != day)
        {
            day = newDay;
            Log.i("Day {0} begins", day + 1);
            progress.OnDayChanged();
        }
    }

    public void Schedule(IUpdatable obj)
    {
        scheduled.Add(obj);
    }

    public void Unschedule(IUpdatable obj)
    {
        scheduled.Remove(obj);
    }

    public void SchedulePostUpdate(IUpdatable obj)
    {
        postUpdate.Add(obj);
    }

    public void UnschedulePostUpdate(IUpdatable obj)
    {
        postUpdate.Remove(obj);
    }

    public void Stop()
    {
        stopCount++;
    }

    public void Continue()
    {
        if (stopCount > 0)
            stopCount--;
    }

    public void ScaleTime(float scale)
    {
        this.scale = scale;
    }

    public bool IsStopped()
    {
        return stopCount > 0;
    }
}
