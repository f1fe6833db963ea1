/// <summary>
/// Lets an entity create its instance through a single call.
/// </summary>
public interface ICustomEntity
{
    void CreatInstance();
}
