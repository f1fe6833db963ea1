/*
 * Checks the active scene name once per frame and finishes when it equals sceneName; until then it
 * keeps waiting.
 */
using System.Collections;


namespace Balance.TutorialActions
{
  public class WaitForScenePlayer : TutorialActionPlayer<WaitForScene>
  {
    public override IEnumerator PlayAction(WaitForScene action)
    {
      while (Scene.ActiveSceneName != action.sceneName)
        yield return null;
    }
  }
}
