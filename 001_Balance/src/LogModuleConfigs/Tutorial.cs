/*
 * Configuration type for the log module that the tutorial controller writes through.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LogModuleConfigs
{
    public class Tutorial : LogModuleConfig<Tutorial> { }
}
