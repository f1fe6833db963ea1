/// <summary>
/// Pairs a task locator with the task holder it belongs to.
/// </summary>
public interface ITaskLocatorHolder
{
	TaskLocator Locator { get; }
	ITaskHolder Holder { get; }
}
