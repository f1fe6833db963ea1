/*
 * A game session's context: game time plus the world, squad, progress actions and story. A holder
 * exposes one through env.
 */
using UnityEngine;
using Balance;

public interface IGameSessionEnvironment : IGameTime
{
    ArcticBaseEntity world { get; }
    Squad squad { get; }
    Balance.ProgressActions ProgressActions { get; }
    IStory story { get; }
}

public interface IGameSessionEnvironmentHolder
{
    IGameSessionEnvironment env { get; }
}
