/*
 * Empty configuration type used as the type argument for StateRandom's LogModule.
 */
using UnityEngine;

namespace LogModuleConfigs
{
    public class StateRandom : LogModuleConfig<StateRandom>
    {
    }
}
