/// <summary>
/// Story event player attached to a prop, whose Play override runs no steps of its own.
/// </summary>
public class FadeInObject : AttachToPropStoryEventPlayer
{
	protected override void Play()
	{
	}
}
