/*
 * Base for strategies that find a scene object on demand; Locate returns null when nothing
 * matches.
 */
using UnityEngine;


namespace Balance.TutorialActions
{
  public abstract class GameObjectLocator
  {
    /// <summary>
    /// Overrides declare their own defaults, but calls made through this type use true.
    /// </summary>
    public abstract GameObject Locate(bool warningIfNotFound = true);

    protected class Log : LogModule<LogModuleConfigs.Tutorial> {}
  }
}
