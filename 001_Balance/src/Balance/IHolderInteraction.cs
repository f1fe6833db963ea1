/*
 * What an NPC does to the task holder it reaches. CreateInstance returns null when the interaction
 * does not apply to that holder; the instance is started, then completed or cancelled.
 */
namespace Balance
{
    public interface IHolderInteraction
    {
        IHolderInteractionInstance CreateInstance(ITaskHolder holder, Character subject);
    }

    public interface IHolderInteractionInstance
    {
        void Start();
        void Complete();
        void Cancel();
    }
}
