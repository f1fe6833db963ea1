/*
 * Base for conditions whose IsMet reports whether a state holds; it is read when a conditional
 * group is chosen.
 */
namespace Balance.TutorialUIConditions
{
  public abstract class TutorialUIConditionBase
  {
    public abstract bool IsMet { get; }
  }
}
