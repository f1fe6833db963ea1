/*
 * A rule a task holder must meet for a task to be generated on it.
 */
namespace Balance.TaskGeneration
{
    public interface ITaskGenerationRule
    {
        bool IsMet(ITaskHolder holder);
    }
}
