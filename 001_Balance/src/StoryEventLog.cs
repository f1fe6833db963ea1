/// <summary>
/// Story event action that logs the current zone anomaly for AnomalySpawn and an error for any
/// other type; it never applies the base anomaly change.
/// </summary>
public class StoryEventLog : IStoryEventAction
{
	public LogEventType type;

	public override void Apply(IGameSessionEnvironment env)
	{
		switch (type)
		{
			case LogEventType.AnomalySpawn:
				{
					Log.i("Current zone anomaly value is {0}", R.game.world.CurrentZone.Anomaly.Value);
					break;
				}
			default:
				{
					Log.e("StoryEventLog type not setted.");
					break;
				}
		}
	}
}
