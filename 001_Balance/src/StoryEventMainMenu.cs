/*
 * Loads the scene named MainMenuScene in place of the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StoryEventMainMenu : IStoryEventAction
{
    public override void Apply(IGameSessionEnvironment env)
    {
        SceneManager.LoadScene("MainMenuScene");
    }
}
