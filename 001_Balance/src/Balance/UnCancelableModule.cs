/*
 * Marks an effect instance's module that cancelling does not remove: when an effect is added again
 * to a character that already has it, only such modules are carried over to the existing instance.
 */
namespace Balance
{
    public interface UnCancelableModule
    {
    }
}
