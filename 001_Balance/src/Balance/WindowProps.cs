/*
 * Declares a props type that adds nothing to CommonProps.
 */
namespace Balance
{
    public class WindowProps : CommonProps
    {
    }
}
