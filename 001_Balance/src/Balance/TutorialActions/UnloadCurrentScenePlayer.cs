/*
 * Unloads the active scene by name, then switches the game audio to menu music, all in a single
 * call.
 */
using FullInspector;
using UnityEngine.SceneManagement;


namespace Balance.TutorialActions
{
  public class UnloadCurrentScenePlayer : TutorialActionSimplePlayer<UnloadCurrentScene>
  {
    public override void PlayAction(UnloadCurrentScene action)
    {
      SceneManager.UnloadScene(SceneManager.GetActiveScene().name);
      GameAudio.Instance.PlayMenuMusic();
    }
  }
}
