/*
 * Story event action that sets IsAvailable on each selected room to the hide flag.
 */
using UnityEngine;

public class ShowHideRoof : IStoryEventAction
{
    [SerializeField]
    private IRoomSelector rooms;
    [SerializeField]
    private bool hide;

    public override void Apply(IGameSessionEnvironment env)
    {
        rooms.GetRooms(env.world.AllRooms).ForEach(r => r.IsAvailable = hide);
    }
}
