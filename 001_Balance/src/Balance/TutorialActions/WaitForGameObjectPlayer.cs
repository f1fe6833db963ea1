/*
 * Polls the locator once per frame with warnings off, and finishes on the first frame it returns
 * an object.
 */
using System.Collections;


namespace Balance.TutorialActions
{
  public class WaitForGameObjectPlayer : TutorialActionPlayer<WaitForGameObject>
  {
    public override IEnumerator PlayAction(WaitForGameObject action)
    {
      while (!action.gameObjectLocator.Locate(false))
        yield return null;
    }
  }
}
