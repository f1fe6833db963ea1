/*
 * Bundles session services behind settable properties. Squad is read through world, and both time
 * values come from gameTime, so those must be assigned before these getters run.
 */
using System;
using Balance;

public class GameSessionEnvironment : IGameSessionEnvironment, IGameTime
{
    public ProgressActions ProgressActions { get; set; }

    public IGameTime gameTime { get; set; }

    public IStory story { get; set; }

    public Squad squad { get { return world.squad; } }

    public ArcticBaseEntity world { get; set; }

    public TimeSpan InGameTime
    {
        get { return gameTime.InGameTime; }
    }

    public double TimeSinceStartInSec
    {
        get { return gameTime.TimeSinceStartInSec; }
    }
}
