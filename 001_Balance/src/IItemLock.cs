/// <summary>
/// A hold on an amount of items that is let go through Release.
/// </summary>
public interface IItemLock
{
    void Release();
    int amount { get; }
}
