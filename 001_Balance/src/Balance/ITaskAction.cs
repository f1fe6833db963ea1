/*
 * An action run on a task holder (a prop or a character) at a task's events.
 */
namespace Balance
{
    public interface ITaskAction
    {
        void Action(ITaskHolder taskHolder);
    }
}
