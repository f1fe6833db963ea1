/*
 * Balance asset that groups an array of tasks into one object.
 */
namespace Balance
{
    public class TaskList : BalanceObject<TaskList>
    {
        public Task[] tasks;
    }
}
