/*
 * Declares UISystem as the log module config for UI system logging.
 */
using UnityEngine;

namespace LogModuleConfigs
{
	public class UISystem : LogModuleConfig<UISystem>{}
}
