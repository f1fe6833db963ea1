/*
 * Shorthand for the Global log module, like Log, for the floor generator's messages.
 */
using LogModuleConfigs;

namespace ArcticBase.Util.Loggers
{
    public class G : LogModule<Global> { }
}
